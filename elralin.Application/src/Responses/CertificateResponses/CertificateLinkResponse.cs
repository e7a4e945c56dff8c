/*
 * Returns a single certificate link string to the caller.
 */
namespace elralin.Application.Responses.CertificateResponses
{
    public class CertificateLinkResponse
    {
        public string CertificateLink { get; set; }
    }
}
