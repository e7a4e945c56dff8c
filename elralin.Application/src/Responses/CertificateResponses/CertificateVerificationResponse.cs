/*
 * Reports whether a certificate checks out and, for display, who earned it, for which training and
 * category, its nullable issue and expiry dates, its title and description, and a download
 * address.
 */
using System;

namespace elralin.Application.Responses.CertificateResponses
{
    public class CertificateVerificationResponse
    {
        public Guid CertificateId { get; set; }
        public bool IsValid { get; set; }
        public string UserName { get; set; } = null!;
        public string TrainingTitle { get; set; } = null!;
        public string TrainingCategory { get; set; } = null!;
        public DateTime? IssueDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string CertificateTitle { get; set; } = null!;
        public string? CertificateDescription { get; set; }
        public string DownloadUrl { get; set; } = null!;
    }
}
