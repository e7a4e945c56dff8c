/*
 * Holds an issued access and refresh token with their creation and expiry times, all fixed at
 * construction.
 */
using elralin.Shared.Messages;

namespace elralin.Application.Responses;

public sealed class TokenResponse(string accessToken, DateTime created, DateTime expiration, string refreshToken) : IResponse
{
    public string AccessToken { get; } = accessToken;
    public DateTime Created { get; } = created;
    public DateTime Expiration { get; } = expiration;
    public string RefreshToken { get; } = refreshToken;
    /// <summary>
    /// Whole seconds between the two times, with the cast dropping any fraction: created at
    /// 10:00:00 and expiring at 10:15:00.9 gives 900, and an expiry before creation gives a
    /// negative number.
    /// </summary>
    public int ExpiresIn => (int)Expiration.Subtract(Created).TotalSeconds;
}
