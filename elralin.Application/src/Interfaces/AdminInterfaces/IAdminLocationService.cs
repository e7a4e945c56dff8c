/*
 * Admin contract for locations. Create, get, update and status change all return the location
 * detail, listing is paged, and delete and recover return only success or failure.
 */
using elralin.Application.Requests.AdminRequests.LocationRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces.AdminInterfaces
{
    public interface IAdminLocationService : IAppService
    {
        Task<ApiResult<LocationDetailResponse>> CreateLocationAsync(CreateLocationRequest request);
        Task<ApiResult<LocationDetailResponse>> GetLocationByIdAsync(Guid id);
        Task<ApiResult<LocationDetailResponse>> UpdateLocationAsync(UpdateLocationRequest request);
        Task<ApiResult> DeleteLocationAsync(Guid id);
        Task<ApiResult> RecoverLocationAsync(Guid id);
        Task<ApiResult<PagedResult<LocationListItemResponse>>> ListLocationsAsync(LocationListRequest request);

        /// <summary>
        /// Takes only the id and no target status, so the new status is derived by the
        /// implementation; the changed detail is returned.
        /// </summary>
        Task<ApiResult<LocationDetailResponse>> UpdateLocationStatusAsync(Guid id);


    }
}
