/*
 * Declares incident category CRUD. The listing returns the whole collection with no paging or
 * filter, and single items are addressed by Guid.
 */
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces;

public interface IIncidentCategoryService : IAppService
{
    Task<ApiResult<ICollection<IncidentCategoryResponse>>> GetAllAsync();
    Task<ApiResult<IncidentCategoryResponse>> GetByIdAsync(Guid id);
    Task<ApiResult> CreateAsync(CreateIncidentCategoryRequest request);
    Task<ApiResult> UpdateAsync(UpdateIncidentCategoryRequest request);
    Task<ApiResult> DeleteAsync(Guid id);
}
