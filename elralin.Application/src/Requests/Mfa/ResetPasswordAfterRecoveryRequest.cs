/*
 * Carries a new password and its confirmation. Nothing here checks that they match.
 */
namespace elralin.Application.Requests.Mfa
{
    public class ResetPasswordAfterRecoveryRequest
    {
        public string NewPassword { get; set; } = string.Empty;
        public string ConfirmPassword { get; set; } = string.Empty;
    }
}
