/*
 * Carries an email and passkey pair, both defaulting to empty strings and unvalidated here.
 */
namespace elralin.Application.Requests.Mfa
{
    public class LoginWithPasskeyRequest
    {
        public string Email { get; set; } = string.Empty;
        public string Passkey { get; set; } = string.Empty;
    }
}
