/*
 * An authorization filter for controllers or actions that demands one named permission per
 * attribute. A request without an authenticated identity ends with 401. Otherwise the current
 * user's id selects their UserRoles rows, and the request passes only if a non-deleted row's role
 * holds a non-deleted RolePermission whose Permission name equals this one. Setting context.Result
 * ends the request there, and leaving it unset lets it continue.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.EntityFrameworkCore;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.PublicApi.Models;
using elralin.PublicApi.ObjectResults;

namespace elralin.PublicApi.ValidationAttributes;

/// <summary>
/// Lets the request through only when one of the signed-in user's roles holds the named
/// permission; anyone else gets 403 (401 when not signed in).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public sealed class HasPermissionAttribute(string permission) : Attribute, IAsyncAuthorizationFilter
{
    /// <summary>
    /// With several attributes, each runs as its own filter, and the first one that sets a result
    /// stops the request, so every listed permission is required.
    /// </summary>
    public string Permission { get; } = permission;

    public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        if (context.HttpContext.User.Identity?.IsAuthenticated != true)
        {
            context.Result = new UnauthorizedObjectResult(ApiResponse.ResponseUnauthorized("There is no active user session found. Please log in to continue."));
            return;
        }

        var services = context.HttpContext.RequestServices;
        var userId = services.GetRequiredService<ICurrentUserProvider>().GetCurrentUser().Id;
        var granted = await services.GetRequiredService<DatabaseContext>().UserRoles
            .AnyAsync(userRole => userRole.UserId == userId
                                  && !userRole.IsDeleted
                                  && userRole.Role.RolePermissions.Any(rolePermission =>
                                      !rolePermission.IsDeleted && rolePermission.Permission.Name == Permission));

        if (!granted)
            context.Result = new ForbiddenObjectResult(ApiResponse.ResponseForbidden("You do not have the permission required for this action."));
    }
}
