/*
 * Declares yes-or-no checks on whether a user holds a role or a permission given by name as a
 * string.
 */
using elralin.Shared.Abstractions;

namespace elralin.Application.Interfaces.common;

public interface IAuthAccessService : IAppService
{
    Task<bool> UserHasRoleAsync(Guid userId, string roleName);
    Task<bool> UserHasPermissionAsync(Guid userId, string permissionName);
}
