/*
 * Carries a free-text reason that defaults to an empty string instead of null.
 */
namespace elralin.Application.Requests.Mfa
{
    public class AdminGenerateMfaResetPasskeyRequest
    {
        public string Reason { get; set; } = string.Empty;
    }
}
