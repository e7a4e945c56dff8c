/*
 * CRUD contract for policy categories. It offers both a filtered, paged query and an unpaged list
 * of all categories; create, update and delete return only success or failure.
 */
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces
{
    public interface IPolicyCategoryService : IAppService
    {
        /// <summary>
        /// Paged and filtered by the request, unlike GetAllAsync, which returns every category as a
        /// plain collection.
        /// </summary>
        Task<ApiResult<PagedResult<PolicyCategoryResponse>>> GetPolicyCategoriesByFilter(GetPolicyCategoriesRequest request);
        Task<ApiResult<ICollection<PolicyCategoryResponse>>> GetAllAsync();
        Task<ApiResult<PolicyCategoryResponse>> GetByIdAsync(Guid id);
        Task<ApiResult> CreateAsync(CreatePolicyCategoryRequest request);
        Task<ApiResult> UpdateAsync(UpdatePolicyCategoryRequest request);
        Task<ApiResult> DeleteAsync(Guid id);
    }
}
