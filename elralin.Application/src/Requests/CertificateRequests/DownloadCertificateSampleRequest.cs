/*
 * Holds the data for producing a sample certificate: its texts, template path, logo, optional
 * signature, placement coordinates and the user it is made for. It has no validation step, unlike
 * the certificate create and update requests.
 */
namespace elralin.Application.Requests.CertificateRequests
{
    public class DownloadCertificateSampleRequest
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? SubText { get; set; }
        public string? PresentationPhrase { get; set; }
        public string? Description { get; set; }
        public string? Path { get; set; }
        public string? Logo { get; set; }
        public Guid? SignatureId { get; set; }
        public Guid UserId { get; set; }
        public ICollection<CertificateCoordinateRequest> Coordinates { get; set; }
        public SignatureRequest Signature { get; set; }
        public string UserName { get; set; }
    }
}
