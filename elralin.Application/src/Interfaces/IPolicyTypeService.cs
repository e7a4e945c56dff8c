/*
 * CRUD contract for policy types. It mirrors the category contract: a filtered paged query, an
 * unpaged full list, get by id, and bare-result create, update and delete.
 */
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces
{
    public interface IPolicyTypeService : IAppService
    {
        /// <summary>
        /// Filtered and paged by the request; GetAllAsync returns every type with no paging.
        /// </summary>
        Task<ApiResult<PagedResult<PolicyTypeResponse>>> GetPolicyTypesByFilter(GetPolicyTypesRequest request);
        Task<ApiResult<ICollection<PolicyTypeResponse>>> GetAllAsync();
        Task<ApiResult<PolicyTypeResponse>> GetByIdAsync(Guid id);
        Task<ApiResult> CreateAsync(CreatePolicyTypeRequest request);
        Task<ApiResult> UpdateAsync(UpdatePolicyTypeRequest request);
        Task<ApiResult> DeleteAsync(Guid id);
    }
}
