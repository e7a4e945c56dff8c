/*
 * Declares category CRUD operations: a paged, request-filtered listing, a single read by Guid, and
 * create, update and delete calls that return a bare ApiResult.
 */
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces
{
    public interface ICategoryService : IAppService
    {
        Task<ApiResult<PagedResult<GetCategoryResponse>>> GetAllAsync(GetCategoriesRequest request);
        Task<ApiResult<GetCategoryResponse>> GetByIdAsync(Guid id);
        Task<ApiResult> CreateAsync(CreateCategoryRequest request);
        Task<ApiResult> UpdateAsync(UpdateCategoryRequest request);
        Task<ApiResult> DeleteAsync(Guid id);
    }
}
