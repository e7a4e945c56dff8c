/*
 * Builds a CurrentUser from the claims of the current HTTP request's principal. Each field needs
 * its claim, and the method throws if any one is missing.
 */
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using Throw;

namespace elralin.Infrastructure.Security.CurrentUserExtract;
public class CurrentUserProvider : ICurrentUserProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public CurrentUserProvider(IHttpContextAccessor _httpContextAccessor)
    {
        this._httpContextAccessor = _httpContextAccessor;
    }

    /// <summary>
    /// Extracts the values of user from claims 
    /// </summary>
    public CurrentUser GetCurrentUser()
    {
        // Throws when there is no active request, for example when called from a background
        // thread.
        _httpContextAccessor.HttpContext.ThrowIfNull();

        // Guid.Parse throws a FormatException if the identifier claim is not a GUID.
        var userId = Guid.Parse(GetSingleClaimValue(ClaimTypes.NameIdentifier));
        var email = GetSingleClaimValue(ClaimTypes.Email);
        // Only the first claim of this type is used, and JWTService.GenerateClaims adds two under
        // it: first name, then last name.
        var name = GetSingleClaimValue(CurrentUser.FirstName);
        var timezone = GetSingleClaimValue(CurrentUser.Timezone);
        var dateFormat = GetSingleClaimValue(CurrentUser.DateFormat);
        var timeFormat = GetSingleClaimValue(CurrentUser.TimeFormat);

        return new CurrentUser(userId, name, email, timezone, dateFormat, timeFormat);
    }

    /// <summary>
    /// Unlike GetSingleClaimValue, this returns every matching value in claim order, and an empty
    /// list when there are none.
    /// </summary>
    private List<string> GetClaimValues(string claimType)
    {
        return _httpContextAccessor.HttpContext.User.Claims
            .Where(claim => claim.Type == claimType)
            .Select(claim => claim.Value)
            .ToList();
    }

    /// <summary>
    /// Takes the first match, and fails with the missing type's name instead of returning null.
    /// </summary>
    private string GetSingleClaimValue(string claimType)
    {
        var claim = _httpContextAccessor.HttpContext.User.Claims
            .FirstOrDefault(c => c.Type == claimType);

        if (claim == null)
        {
            throw new InvalidOperationException($"Required claim '{claimType}' is missing from the authentication token.");
        }

        return claim.Value;
    }
}
