/*
 * Carries a training's certificate settings; its Id is a string, and ExpirationInDays sits beside
 * a flag that says whether expiry applies.
 */
namespace elralin.Application.Responses.CertificateResponses
{
    public class TrainingCertificateResponse
    {
        public string Id { get; set; }
        public string CertificateTitle { get; set; }
        public string SubTitle { get; set; }
        public string Description { get; set; }
        public int ExpirationInDays { get; set; }
        public bool IsCertExpirationEnabled { get; set; }
    }
}
