/*
 * Tells whether a password reset is still required after MFA verification.
 */
namespace elralin.Application.Responses.Mfa;

public class MfaVerificationResultResponse
{
    public bool RequiresPasswordReset { get; set; }
}
