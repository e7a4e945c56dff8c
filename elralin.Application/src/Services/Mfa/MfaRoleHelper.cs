/*
 * Decides whether a user holds admin rights by following user roles to role permissions to
 * permission names in three queries. It then checks whether any of those names appears in the
 * admin permission set. The MFA setup service uses it to gate the recovery-key and
 * security-question steps.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Constants;

namespace elralin.Application.Services.Mfa;

internal static class MfaRoleHelper
{
    public static async Task<bool> IsAdminAsync(DatabaseContext context, Guid userId)
    {
        // Having no roles or no permissions short-circuits to false before any later query runs.
        var roleIds = await context.UserRoles.Where(ur => ur.UserId == userId).Select(ur => ur.RoleId).Distinct().ToListAsync();
        if (roleIds.Count == 0) return false;

        var permissionIds = await context.RolePermissions.Where(rp => roleIds.Contains(rp.RoleId)).Select(rp => rp.PermissionId).Distinct().ToListAsync();
        if (permissionIds.Count == 0) return false;

        var permissionNames = await context.Permissions.Where(p => permissionIds.Contains(p.Id)).Select(p => p.Name).ToListAsync();
        var adminNames = AdminPermissionNames.All.Select(p => p.Name).ToHashSet();
        return permissionNames.Any(n => adminNames.Contains(n));
    }
}
