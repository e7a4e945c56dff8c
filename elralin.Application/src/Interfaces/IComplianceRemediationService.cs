/*
 * Declares remediation item operations. It can create an item, list items paged by request, read
 * or update one by Guid, and build pre-fill data for a new item from an assessment gap.
 */
using System;
using System.Threading.Tasks;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;
using elralin.Application.Responses.ComplianceManagement.ComplianceAssessment;

namespace elralin.Application.Interfaces
{
    public interface IComplianceRemediationService : IAppService
    {
        /// <summary>
        /// Create returns the stored item as a response, while UpdateRemediationAsync returns only
        /// a bare ApiResult.
        /// </summary>
        Task<ApiResult<ComplianceRemediationResponse>> CreateRemediationItemAsync(CreateRemediationRequest request);
        Task<ApiResult<Shared.Responses.PagedResult<ComplianceRemediationResponse>>> GetAllRemediationsAsync(GetRemediationsRequest request);
        Task<ApiResult<ComplianceRemediationResponse>> GetRemediationByIdAsync(Guid id);
        Task<ApiResult> UpdateRemediationAsync(UpdateRemediationRequest request);
        /// <summary>
        /// Keyed by an answer id, not a remediation id, because the pre-fill is drawn from the
        /// answered question that produced the gap.
        /// </summary>
        Task<ApiResult<RemediationPreFillResponse>> GetRemediationPreFillFromGapAsync(Guid answerId);
    }

}
