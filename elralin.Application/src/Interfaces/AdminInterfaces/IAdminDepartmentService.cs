/*
 * Admin CRUD contract for departments. Create, get and update return the full detail response,
 * listing is paged, and delete and recover are keyed by Guid alone and carry no payload back.
 */
using elralin.Application.Requests.AdminRequests.DepartmentRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces.AdminInterfaces
{

    public interface IAdminDepartmentService : IAppService
    {
        Task<ApiResult<DepartmentDetailResponse>> CreateDepartmentAsync(CreateDepartmentRequest request);

        Task<ApiResult<DepartmentDetailResponse>> GetDepartmentByIdAsync(Guid id);

        Task<ApiResult<PagedResult<DepartmentListItemResponse>>> ListDepartmentsAsync(DepartmentListRequest request);

        /// <summary>
        /// Unlike get, delete and recover, update takes the department id inside the request rather
        /// than as a separate argument.
        /// </summary>
        Task<ApiResult<DepartmentDetailResponse>> UpdateDepartmentAsync(UpdateDepartmentRequest request);

        Task<ApiResult> DeleteDepartmentAsync(Guid id);

        /// <summary>
        /// Recovery is the counterpart of delete: both take the same Guid id and return only
        /// success or failure.
        /// </summary>
        Task<ApiResult> RecoverDepartmentAsync(Guid id);
    }
}
