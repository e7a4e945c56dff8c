/*
 * Declares the asynchronous operations offered for incidents: create, read, update and delete;
 * paged and unpaged listing; reporting and reassignment; investigation; breach assessment;
 * determination review; closing; evidence packs; audit logs and history; and compliance officers.
 * Every method except GenerateEvidencePackAsync and CloseIncidentIfAllDateNotificaitonCompleted
 * wraps its outcome in an ApiResult, either untyped or carrying a response.
 */
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;
using System;
using System.Collections.Generic;

namespace elralin.Application.Interfaces
{
    public interface IIncidentService : IAppService
    {
        /// <summary>
        /// This method and GetAllIncidentsAsync take the same request type and return the same page
        /// type.
        /// </summary>
        Task<ApiResult<PagedResult<IncidentResponse>>> GetAllIncidentsByFilter(GetAllIncidentsRequest request);
        /// <summary>
        /// Unlike the two paged methods, this takes no request and returns an unpaged collection.
        /// </summary>
        Task<ApiResult<ICollection<IncidentResponse>>> GetAllAsync();
        Task<ApiResult<IncidentResponse>> GetByIdAsync(Guid id);
        /// <summary>
        /// Create, update and delete return an untyped ApiResult, so callers get a status but no
        /// created or updated incident back.
        /// </summary>
        Task<ApiResult> CreateAsync(CreateIncidentRequest request);
        Task<ApiResult> UpdateAsync(UpdateIncidentRequest request);
        Task<ApiResult> DeleteAsync(Guid id);
        Task<ApiResult<PagedResult<IncidentResponse>>> GetAllIncidentsAsync(GetAllIncidentsRequest request);

        Task<ApiResult> ReportIncidentAsync(ReportIncidentRequest request);
        /// <summary>
        /// The detail, investigation and breach assessment lookups are each keyed only by the
        /// incident's Guid.
        /// </summary>
        Task<ApiResult<IncidentDetailResponse>> GetIncidentDetailAsync(Guid incidentId);
        Task<ApiResult<InvestigationResponse>> GetInvestigationAsync(Guid incidentId);

        Task<ApiResult> ReassignIncidentAsync(ReassignIncidentRequest request);

        Task<ApiResult<BreachAssessmentResponse>> GetBreachAssessmentAsync(Guid incidentId);
        Task<ApiResult> SubmitBreachAssessmentAsync(SubmitBreachAssessmentRequest request);

        /// <summary>
        /// Takes just the incident id, with no request body.
        /// </summary>
        Task<ApiResult> BeginInvestigationAsync(Guid incidentId);
        Task<ApiResult> ReviewIncidentByComplianceOfficerAsync(ReviewIncidentByComplianceOfficerRequest request);
        Task<ApiResult> ConfirmDeterminationAsync(ConfirmDeterminationRequest request);
        Task<ApiResult> ReviseDeterminationAsync(ReviseDeterminationRequest request);

        /// <summary>
        /// closureSummary is optional and may be null.
        /// </summary>
        Task<ApiResult> CloseIncidentAsync(Guid incidentId, string? closureSummary = null);
        /// <summary>
        /// Unlike ExportAssessmentReportAsync, the tuple comes back without an ApiResult wrapper,
        /// so there is no result status to check.
        /// </summary>
        Task<(byte[] Content, string FileName, string ContentType)> GenerateEvidencePackAsync(
            Guid incidentId,
            string format);

        Task<ApiResult<List<IncidentAuditLogResponse>>> GetIncidentAuditLogsAsync(Guid incidentId);
        Task<ApiResult<IncidentHistoryResponse>> GetIncidentHistoryAsync(Guid incidentId);

        Task<ApiResult<List<ComplianceOfficerResponse>>> GetComplianceOfficersAsync();

        /// <summary>
        /// Returns a plain Task with no result, so callers cannot tell whether the incident was
        /// closed.
        /// </summary>
        Task CloseIncidentIfAllDateNotificaitonCompleted(Guid incidentId);

        /// <summary>
        /// The request type comes from a different namespace and is written fully qualified.
        /// </summary>
        Task<ApiResult> AddComplianceOfficer(elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.CreateComplianceOfficerRequest request);
        /// <summary>
        /// Takes no arguments and carries no payload, so only the result status reports the answer.
        /// </summary>
        Task<ApiResult> IsAuthenticatedUser();
        Task<ApiResult> AddInvestigationNoteAsync(AddInvestigationNoteRequest request);
        Task<ApiResult> UploadInvestigationFilesAsync(UploadInvestigationFilesRequest request);
        Task<ApiResult> UpdateIncidentStatusAsync(UpdateIncidentStatusRequest request);
        /// <summary>
        /// Unlike the audit log and history lookups, this takes no incident id.
        /// </summary>
        Task<ApiResult<List<IncidentNotificationResponse>>> GetIncidentNotificationsAsync();
    }
}
