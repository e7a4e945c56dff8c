/*
 * Declares the user side of exam retakes: creating a retake request, and paging through retake
 * requests with an optional status.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.UserRequests.Retake;
using elralin.Application.Responses.UserResponses.RetakeResponses;
using elralin.Shared.Enums.Training;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.UserInterfaces;

/// <summary>
/// Service-level interface for User Retake (Exam Retake) operations.
/// </summary>
public interface IUserRetake : IAppService
{
    Task<ApiResult> CreateRetakeRequestAsync(CreateRetakeRequest request);
    /// <summary>
    /// The nullable status follows IAdminRetakeRequestService.GetAllAsync, but the request type
    /// here is the user variant.
    /// </summary>
    Task<ApiResult<Shared.Responses.PagedResult<UserRetakeRequestsResponse>>> GetRetakeRequestsAsync(UserGetRetakeRequestsRequest request, RetakeStatus? retakeStatus);
}
