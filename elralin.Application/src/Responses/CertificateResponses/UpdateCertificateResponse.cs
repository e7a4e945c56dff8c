/*
 * Returns the updated certificate's id as a string.
 */
namespace elralin.Application.Responses.CertificateResponses
{
    public class UpdateCertificateResponse
    {
        public string Id { get; set; }
    }
}
