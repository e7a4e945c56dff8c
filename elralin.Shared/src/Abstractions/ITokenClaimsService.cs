/*
 * Issues access tokens from claims, six hours by default, and refresh tokens.
 */
using elralin.Shared.Records;
using System.Security.Claims;

namespace elralin.Shared.Abstractions;

public interface ITokenClaimsService
{
    AccessToken GenerateAccessToken(Claim[] claims, int? expiresInSeconds = 6 * 3600);
    string GenerateRefreshToken();
}
