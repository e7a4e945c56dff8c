/*
 * Declares inventory operations: a paged filtered listing and an unpaged full listing, a read by
 * Guid, and create, update and delete calls returning a bare ApiResult.
 */
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces
{
    public interface IInventoryService : IAppService
    {
        /// <summary>
        /// Paged and driven by the request's filters, whereas GetAllAsync returns every inventory
        /// as a plain collection.
        /// </summary>
        Task<ApiResult<PagedResult<InventoryResponse>>> GetInventoriesByFilter(GetInventoriesRequest request);
        Task<ApiResult<ICollection<InventoryResponse>>> GetAllAsync();
        Task<ApiResult<InventoryResponse>> GetByIdAsync(Guid id);
        Task<ApiResult> CreateAsync(CreateInventoryRequest request);
        Task<ApiResult> UpdateAsync(UpdateInventoryRequest request);
        Task<ApiResult> DeleteAsync(Guid id);
    }
}
