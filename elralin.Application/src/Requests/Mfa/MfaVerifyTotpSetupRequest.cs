/*
 * Carries a secret and a code, both empty by default and unvalidated here.
 */
namespace elralin.Application.Requests.Mfa
{
    public class MfaVerifyTotpSetupRequest
    {
        public string Secret { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
    }
}
