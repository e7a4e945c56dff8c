/*
 * Contract for public-user agreement access: reading an agreement's details by id and submitting a
 * signature, with both outcomes reported through ApiResult.
 */
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Application.Responses;
using elralin.Application.Requests;

namespace elralin.Application.Services;

public interface IPubUsrService : IAppService
{

    Task<ApiResult<PublicUserAgreementDetailResponse>> GetPublicUserAgreementDetailsAsync(Guid agreementId);

    Task<ApiResult> PublicUserSignAgreementAsync(PublicUserSignAgreementRequest request);
}
