/*
 * Declares team management: create, a paged listing through the shared PagedRequest contract,
 * update by id, delete and recover by id, and removing a single user from a team.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Contracts;
using elralin.Application.Requests.RoleAndPermissionRequests;
using elralin.Application.Responses.RoleAndPermissionResponse;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces.RoleAndPermission;

public interface ITeamService : IAppService
{
    Task<ApiResult<TeamDetailResponse>> CreateTeamAsync(CreateTeamRequest request);
    Task<ApiResult<Shared.Responses.PagedResult<TeamListItemResponse>>> GetAllTeamsAsync(PagedRequest request);
    Task<ApiResult<TeamDetailResponse>> UpdateTeamAsync(Guid id, UpdateTeamRequest request);
    Task<ApiResult> DeleteTeamAsync(Guid id);
    /// <summary>
    /// Takes the team id first and the user id second; because both are Guids, swapping them still
    /// compiles.
    /// </summary>
    Task<ApiResult> RemoveUserAsync(Guid teamId, Guid userId);
    Task<ApiResult> RecoverTeamAsync(Guid teamId);

}
