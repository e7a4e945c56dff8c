/*
 * Carries one code string that starts empty rather than null, with no validation.
 */
namespace elralin.Application.Requests.Mfa
{
    public class VerifyTotpRequest
    {
        public string Code { get; set; } = string.Empty;
    }
}
