/*
 * Declares role management: create, list, read by id, update, delete, and a status change.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;

public interface IRoleService : IAppService
{
    Task<ApiResult<RoleResponse>> CreateRoleAsync(CreateRoleRequest request);
    Task<ApiResult<List<RoleResponse>>> GetRolesAsync();
    Task<ApiResult<RoleResponse>> GetRoleByIdAsync(Guid roleId);
    /// <summary>
    /// Unlike GetRoleByIdAsync and DeleteAsync, this takes no separate role id argument.
    /// </summary>
    Task<ApiResult<RoleResponse>> UpdateRoleAsync(UpdateRoleRequest request);
    Task<ApiResult> DeleteAsync(Guid id);
    /// <summary>
    /// Both this and DeleteAsync return a plain ApiResult with no payload.
    /// </summary>
    Task<ApiResult> UpdateRoleStauts (UpdateRoleStatusRequest request);



}
