/*
 * Admin contract for reading a role's permissions of one PermissionType and for saving permission
 * changes.
 */
using elralin.Application.Requests.AdminRequests.PermissionRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces
{ 
    public interface IAdminPermissionService : IAppService
    {
        /// <summary>
        /// The Guid is a role id, and PermissionType narrows which permissions come back.
        /// </summary>
        Task<ApiResult<List<PermissionViewResponse>>> GetPermissionsByRoleIdAsync(Guid id, PermissionType type);
        /// <summary>
        /// Returns a detail view rather than the list shape of the getter.
        /// </summary>
        Task<ApiResult<PermissionDetailViewResponse>> UpdatePermissionsAsync(UpdatePermissionsRequest request);

    }
}
