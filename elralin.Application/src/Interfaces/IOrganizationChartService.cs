/*
 * Contract for the organisation chart: reading it, setting the CEO, adding and removing reporting
 * links, and listing users eligible as CEO or as reporting users.
 */
using elralin.Application.Requests.OrganizationChartRequests;
using elralin.Application.Responses.OrganizationChartResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces {
    public interface IOrganizationChartService : IAppService
    {
        Task<ApiResult<OrganizationChartResponse>> GetOrganizationChartAsync();


        /// <summary>
        /// Setting the CEO and adding hierarchy both return the whole updated chart.
        /// </summary>
        Task<ApiResult<OrganizationChartResponse>> SetCeoAsync(SetCeoRequest request);


        Task<ApiResult<OrganizationChartResponse>> AddHierarchyAsync(AddHierarchyRequest request);


        /// <summary>
        /// Removal is keyed by the reporting user's id alone and returns no chart.
        /// </summary>
        Task<ApiResult> RemoveHierarchyAsync(Guid reportingUserId);


        Task<ApiResult<AvailableUsersResponse>> GetUsersForCeoAsync();


        Task<ApiResult<AvailableUsersResponse>> GetReportingUsersAsync();
    }
}
