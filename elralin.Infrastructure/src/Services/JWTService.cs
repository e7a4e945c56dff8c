/*
 * Builds claim sets for three kinds of token: session claims from a user and their settings, short
 * verification claims, and vendor assessment claims. The verification and vendor sets go to
 * ITokenClaimsService, which returns the token string together with its creation and expiry times.
 * Verification tokens are wrapped in a Token and added to the user, while vendor tokens return
 * only the string. The Extract methods read single preference claims from the current request's
 * identity and return null when a claim is missing.
 */
using System.Text.Json;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Throw;
using System.Net.Http.Headers;

using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Infrastructure.Security.CurrentUserExtract;

namespace elralin.Infrastructure.Services;

public class JWTService : IJWTService, IAppService
{
    private ITokenClaimsService _tokenClaimsService;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public JWTService(ITokenClaimsService _tokenClaimsService, IHttpContextAccessor _httpContextAccessor)
    {
        this._tokenClaimsService = _tokenClaimsService;
        this._httpContextAccessor = _httpContextAccessor;

    }

    /// <summary>
    /// Each call gets a new Jti, so repeated calls for the same user differ. Sub holds the first
    /// name, while NameIdentifier and UniqueName both hold the user id. These claims include every
    /// type that CurrentUserProvider.GetCurrentUser requires.
    /// </summary>
    public Claim[] GenerateClaims(User user, Setting setting)
    {
        var claims = new Claim[]
        {
            new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new Claim(JwtRegisteredClaimNames.Email, user.Email.ToString(), ClaimTypes.Email),
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")),
            new Claim(JwtRegisteredClaimNames.UniqueName, user.Id.ToString()),
            new Claim(JwtRegisteredClaimNames.Sub, user.FirstName, ClaimValueTypes.String),

            new Claim(CurrentUser.FirstName, user.FirstName, ClaimValueTypes.String),
            new Claim(CurrentUser.FirstName, user.LastName, ClaimValueTypes.String),
            new Claim(CurrentUser.Timezone, setting.Timezone, ClaimValueTypes.String),
            new Claim(CurrentUser.DateFormat, setting.DateFormat, ClaimValueTypes.String),
            new Claim(CurrentUser.TimeFormat, setting.TimeFormat, ClaimValueTypes.String)
        };

        return claims;
    }

    /// <summary>
    /// This set has no timezone, date or time format claims, so GetCurrentUser would throw on a
    /// principal built only from it.
    /// </summary>
    private static Claim[] GenerateVerificationClaims(User user)
    {
        var claims = new Claim[]
        {
            new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")),
            new Claim(JwtRegisteredClaimNames.UniqueName, user.Id.ToString()),
            new Claim(JwtRegisteredClaimNames.Email, user.Email.ToString(), ClaimTypes.Email),
        };

        return claims;
    }

    /// <summary>
    /// The recipient is identified by email and the assessment and provider ids, not by a user id.
    /// </summary>
    private static Claim[] GenerateVendorAssessmentClaims(Guid assessmentInstanceId, Guid serviceProviderId, string recipientEmail)
    {
        var claims = new Claim[]
        {
            new Claim("AssessmentInstanceId", assessmentInstanceId.ToString(), ClaimValueTypes.String),
            new Claim("ServiceProviderId", serviceProviderId.ToString(), ClaimValueTypes.String),
            new Claim(JwtRegisteredClaimNames.Email, recipientEmail, ClaimTypes.Email),
            new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString("N")),
        };

        return claims;
    }

    public Token GenerateVerificationToken(User user, TokenTypeEnum tokenType)
    {
        var claims = GenerateVerificationClaims(user);
        // The lifetime argument is the same 5000 used for vendor tokens.
        var (token, createdAt, expiresOnUtc) = _tokenClaimsService.GenerateAccessToken(claims, 5000); ;

        var tokenString = token;
        var created = createdAt;
        var expires = expiresOnUtc;

        var userToken = new Token(tokenString, string.Empty, created, expires, tokenType);
        // Adds the token to the user entity only; nothing here saves it.
        user.AddToken(userToken);
        return userToken;
    }

    public string? ExtractTimezone()
    {
        // The result is null when the identity is not a ClaimsIdentity or has no such claim; the
        // first matching claim wins.
        var identity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
        return identity?.Claims
             .Where(c => c.Type == CurrentUser.Timezone)
             .Select(x => x.Value)
             .FirstOrDefault();
    }

    /// <summary>
    /// Same lookup as ExtractTimezone, for the date format claim.
    /// </summary>
    public string? ExtractDateFormat()
    {
        var identity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
        return identity?.Claims
             .Where(c => c.Type == CurrentUser.DateFormat)
             .Select(x => x.Value)
             .FirstOrDefault();
    }

    public string? ExtractTimeFormat()
    {
        var identity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
        return identity?.Claims
             .Where(c => c.Type == CurrentUser.TimeFormat)
             .Select(x => x.Value)
             .FirstOrDefault();
    }

    public string GenerateVendorAssessmentToken(ComplianceAssessmentInstance instance, string recipientEmail)
    {
        // The null-forgiving .Value throws InvalidOperationException when the instance has no
        // service provider, so callers must pass one that has it.
        var claims = GenerateVendorAssessmentClaims(instance.Id, instance.ServiceProviderId!.Value, recipientEmail);
        var (token, createdAt, expiresOnUtc) = _tokenClaimsService.GenerateAccessToken(claims, 5000);

        // The creation and expiry times are thrown away, and the token is not stored anywhere.
        return token;
    }
}
