/*
 * Builds HMAC-SHA256 signed JWTs that hold the given claims, along with opaque random refresh
 * tokens.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using elralin.Shared.Abstractions;
using elralin.Shared.AppSettings;
using elralin.Shared.Records;

namespace elralin.Infrastructure.Services;

/// <summary>
/// Signs access tokens with the JwtOptions secret (HMAC SHA-256) and makes random refresh tokens.
/// </summary>
public sealed class TokenClaimsService(IOptions<JwtOptions> jwtOptions, IDateTimeService dateTimeService) : ITokenClaimsService, IAppService
{
    private readonly JwtOptions _options = jwtOptions.Value;

    /// <summary>
    /// The default is 21600 seconds (6 hours). JwtOptions.Seconds applies only when the caller
    /// passes null explicitly.
    /// </summary>
    public AccessToken GenerateAccessToken(Claim[] claims, int? expiresInSeconds = 6 * 3600)
    {
        var createdAt = dateTimeService.Now;
        var expiresAt = createdAt.AddSeconds(expiresInSeconds ?? _options.Seconds);
        // The signing key is the UTF-8 bytes of the configured secret.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_options.Secret));

        var token = new JwtSecurityToken(
            issuer: _options.Issuer,
            audience: _options.Audience,
            claims: claims,
            notBefore: createdAt,
            expires: expiresAt,
            signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256));

        // Returns the serialized token together with the same creation and expiry times written
        // into it.
        return new AccessToken(new JwtSecurityTokenHandler().WriteToken(token), createdAt, expiresAt);
    }

    /// <summary>
    /// 64 random bytes become an 88-character Base64 string.
    /// </summary>
    public string GenerateRefreshToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
}
