/*
 * Declares a single lookup that returns the permissions linked to a role id, narrowed by a
 * PermissionType value.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces;

public interface IUserPermissionService : IAppService
{
    public Task<ApiResult<List<PermissionResponse>>> GetPermissionsByRoleIdAsync(Guid id, PermissionType type);
}
