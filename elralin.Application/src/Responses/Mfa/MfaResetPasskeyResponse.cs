/*
 * Returns an MFA reset passkey, with its expiry given both as a time and in minutes.
 */
namespace elralin.Application.Responses.Mfa;

public class MfaResetPasskeyResponse
{
    public string Passkey { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
    public int ExpiresInMinutes { get; set; }
}
