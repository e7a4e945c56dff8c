/*
 * Declares the asset operations of the application layer. They are a paged listing driven by a
 * filter request, two reads by Guid with different response shapes (detail and edit), and create,
 * update and delete calls that return a bare ApiResult.
 */
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;
using System;
using System.Threading.Tasks;

namespace elralin.Application.Interfaces
{
    public interface IAssetService : IAppService
    {
        Task<ApiResult<PagedResult<AssetResponse>>> GetAllAsync(GetAllAssetsRequest request);
        Task<ApiResult<AssetDetailResponse>> GetByIdAsync(Guid id);
        Task<ApiResult<AssetForEditResponse>> GetByIdForEditAsync(Guid id);
        Task<ApiResult> CreateAsync(CreateAssetRequest request);
        Task<ApiResult> UpdateAsync(UpdateAssetRequest request);
        Task<ApiResult> DeleteAsync(Guid id);

        Task<ApiResult> AddHipaaAgreementAsync(AddHipaaAgreementRequest request);
        /// <summary>
        /// Keyed by the asset's id, so an agreement added through AddHipaaAgreementAsync is read
        /// back through the asset it belongs to.
        /// </summary>
        Task<ApiResult<HipaaAgreementResponse>> GetHipaaAgreementAsync(Guid assetId);
    }
}
