/*
 * Carries the full layout of one certificate design: text, image paths, colors, an optional
 * signature and watermark, and the positioned elements placed on it.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.CertificateResponses
{
    public class CertificateDetailResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string? SubText { get; set; }
        public string? PresentationPhrase { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public string Logo { get; set; }
        public string? SignaturePath { get; set; }
        public string PrimaryColor { get; set; }
        public string? SecondaryColor { get; set; }
        public bool HasWatermark { get; set; }
        public string? WaterMarkText { get; set; }
        /// <summary>
        /// Each coordinate entry gives an element type and its X and Y position on the certificate.
        /// </summary>
        public ICollection<CertificateListCoordinateResponse> CertificateCoordinates { get; set; }
    }
}
