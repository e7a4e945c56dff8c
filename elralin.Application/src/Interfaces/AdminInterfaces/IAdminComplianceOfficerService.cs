/*
 * Defines the admin contract for compliance officers and compliance settings. It covers a paged
 * officer listing, an officer update, a flat list of available officers, and a read/write pair for
 * one settings object. Every call is asynchronous and wrapped in ApiResult.
 */
using elralin.Application.Requests.AdminRequests.ComplianceRequests;
using elralin.Application.Responses.AdminResponses.ComplianceResponses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces.AdminInterfaces
{
    public interface IAdminComplianceOfficerService : IAppService
    {
         Task<ApiResult<PagedResult<ComplianceOfficerListResponse>>> GetComplianceOfficersAsync(GetComplianceOfficersRequest request);
         /// <summary>
         /// The update returns a bare ApiResult, so callers get success or failure but no refreshed
         /// officer.
         /// </summary>
         Task<ApiResult> UpdateComplianceOfficerAsync(UpdateComplianceOfficerRequest request);
         Task<ApiResult<List<AvailableOfficerResponse>>> GetAvailableOfficersAsync(GetAvailableOfficersRequest request);
         Task<ApiResult<ComplianceSettingsResponse>> GetComplianceSettingsAsync();
         Task<ApiResult> UpdateComplianceSettingsAsync(UpdateComplianceSettingsRequest request);
    }
}
