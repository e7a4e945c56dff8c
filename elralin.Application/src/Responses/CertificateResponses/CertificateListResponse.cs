/*
 * Carries one certificate design in a list, like the detail view but with the signature id added
 * and without the watermark text.
 */
using System;
using System.Collections.Generic;

namespace elralin.Application.Responses.CertificateResponses
{
    public class CertificateListResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string? SubText { get; set; }
        public string? PresentationPhrase { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public string Logo { get; set; }
        /// <summary>
        /// Both signature fields are nullable, so a design without a signature may leave them
        /// empty.
        /// </summary>
        public Guid? SignatureId { get; set; }
        public string? SignaturePath { get; set; }
        public string PrimaryColor { get; set; }
        public string? SecondaryColor { get; set; }
        public bool HasWatermark { get; set; }
        public ICollection<CertificateListCoordinateResponse> CertificateCoordinates { get; set; }
    }
}
