/*
 * Declares the admin side of retake requests: a paged listing, a lookup by id, and approve and
 * deny calls that each take their own request object.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.AdminRequests.RetakeRequests;
using elralin.Application.Responses.AdminResponses.RetakeResponses;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces;

public interface IAdminRetakeRequestService : IAppService
{
    /// <summary>
    /// retakeStatus is nullable and passed separately from the paging request.
    /// </summary>
    Task<ApiResult<PagedResult<RetakeRequestsResponse>>> GetAllAsync(GetRetakeRequestsRequest request, RetakeStatus? retakeStatus);
    /// <summary>
    /// Returns a non-generic ApiResult, so the signature carries no typed payload for the request
    /// it looks up.
    /// </summary>
    Task<ApiResult> GetByIdAsync(Guid id);
    Task<ApiResult> ApproveAsync(ApproveRetakeRequest request);
    Task<ApiResult> DenyAsync(DenyRetakeRequest request);
}
