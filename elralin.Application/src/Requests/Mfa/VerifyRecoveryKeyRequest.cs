/*
 * Carries one recovery key string that starts empty rather than null.
 */
namespace elralin.Application.Requests.Mfa
{
    public class VerifyRecoveryKeyRequest
    {
        public string RecoveryKey { get; set; } = string.Empty;
    }
}
