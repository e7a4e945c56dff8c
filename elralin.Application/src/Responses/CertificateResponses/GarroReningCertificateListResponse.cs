/*
 * Lists one certificate a user holds, with issue and expiry times as optional pre-formatted
 * strings split into date and time parts, a status text, and a flag for attestation download.
 */
using System;

namespace elralin.Application.Responses.CertificateResponses
{
    public class GarroReningCertificateListResponse
    {
        public Guid Id { get; set; }
        public Guid TrainingId { get; set; }
        public string CertificateTitle { get; set; } = null!;
        public string IssuingCourseItem { get; set; } = null!;
        public string? IssuedAt { get; set; }
        public string? IssuedAtDate { get; set; }
        public string? IssuedAtTime { get; set; }
        public string? ExpiresAt { get; set; }
        public string? ExpiresAtDate { get; set; }
        public string? ExpiresAtTime { get; set; }
        public string Status { get; set; }
        public Guid CertificateId { get; set; }
        public bool IsCertAttestationDownloadEnabled { get; set; }
    }
}
