/*
 * Declares the user's view of learning paths: a paged listing and a detail read.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.UserRequests.LearningRequests;
using elralin.Application.Responses.UserResponses.LearningPathResponses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.UserInterfaces;

public interface IUserLearningPathService : IAppService
{
    Task<ApiResult<Shared.Responses.PagedResult<UserLearningPathListResponse>>> GetAllAsync(GetAllLearningPathRequest request);
    /// <summary>
    /// Takes a request object alongside the id, so the id is not the only input to the detail.
    /// </summary>
    Task<ApiResult<UserLearningPathDetailResponse>> GetDetailAsync(Guid id, GetLearningPathDetailRequest request);
}
