/*
 * Declares user administration. It covers creating a single user or importing a file of users,
 * paged and unpaged listings, and changes to details, status and role. It also covers deletion and
 * recovery, and the invitation steps of resending and accepting.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared.Abstractions;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;

public interface IUserService : IAppService
{
    Task<ApiResult<UserDetailResponse>> CreateUserAsync(CreateUserRequest request);
    /// <summary>
    /// Takes the raw ASP.NET Core IFormFile and returns a list of UserDetailResponse.
    /// </summary>
    Task<ApiResult<List<UserDetailResponse>>> ImportUsersAsync(IFormFile request);
    Task<ApiResult<Shared.Responses.PagedResult<UserListItemResponse>>> GetAllUsersAsync(Requests.AdminRequests.UserViewRequest request);

    Task<ApiResult<UserDetailResponse>> UpdateUserAsync(Guid id, UpdateUserRequest request);
    Task<ApiResult> DeleteUserAsync(Guid id);
    /// <summary>
    /// Takes only the id; no target status appears among the arguments.
    /// </summary>
    Task<ApiResult<UserDetailResponse>> UpdateUserStatusAsync(Guid id);
    Task<ApiResult<UserDetailResponse>> GetUserByIdAsync(Guid id);
    Task<ApiResult> ResendInvitationEmailAsync(ResendInvitationEmailRequest request);
    Task<ApiResult> AcceptInvitationAsync(AcceptInvitationRequest request);
    Task<ApiResult> RecoverUserAsync(Guid userId);
    /// <summary>
    /// Overloads the paged GetAllUsersAsync. A call with no arguments binds here, because the
    /// parameter defaults to false and the paged version requires a request, and it returns an
    /// unpaged collection.
    /// </summary>
    Task<ApiResult<ICollection<UserDetailResponse>>> GetAllUsersAsync(bool getOnlyComplianceUsers = false);
    Task<ApiResult> UpdateUserRole(UpdateUserRoleRequest request);
    Task<ApiResult<ICollection<UserListSimpleResponse>>> GetAllUsersSimpleAsync();

}
