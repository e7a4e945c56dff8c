/*
 * Reports two-factor state and the authenticator key; the Id here is a string, not a Guid.
 */
namespace elralin.Application.Responses;
public class MfaAuthenticatorTokenResponse
{
    public string Id { get; set; } = null!;
    public bool IsTwoFactorEnabled { get; set; }
   public string AuthenticatorKey { get; set; } = null!;
}
