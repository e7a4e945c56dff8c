/*
 * Contract for reading the compliance roadmap as a single response object and for changing the
 * status of one step, with each change sent as its own request.
 */
using elralin.Application.Requests.AdminRequests.ComplianceRequests;
using elralin.Application.Responses.AdminResponses.ComplianceResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces
{
    public interface IAdminComplianceRoadmapService : IAppService
    {
        Task<ApiResult<ComplianceRoadmapResponse>> GetComplianceRoadmapAsync();
        /// <summary>
        /// Returns a bare ApiResult, so the updated roadmap must be read again with the getter.
        /// </summary>
        Task<ApiResult> UpdateComplianceStepStatusAsync(UpdateComplianceStepStatusRequest request);
    }
}
