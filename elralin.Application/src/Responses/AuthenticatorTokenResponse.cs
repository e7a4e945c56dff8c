/*
 * Pairs an identifier with an optional, possibly null authenticator key value.
 */
namespace elralin.Application.Responses;

public class AuthenticatorTokenResponse
{
    public Guid Id { get; set; }
    public string? AuthenticatorKey { get; set; }
}
