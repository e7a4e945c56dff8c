/*
 * Declares the compliance assessment workflow. It lists and reads templates and their questions,
 * starts, continues and submits assessment instances, and derives reports, gap summaries and
 * remediation lists from an instance. An instance can also be flagged as the annual SRA and
 * exported as a file. Every call returns an ApiResult, and the per-instance calls are keyed by the
 * instance's Guid.
 */
using System;
using System.Threading.Tasks;
using elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;
using elralin.Application.Responses.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    public interface IComplianceAssessmentService : IAppService
    {
        Task<ApiResult<System.Collections.Generic.ICollection<ComplianceAssessmentTemplateResponse>>> GetAllComplianceAssessmentsAsync();
        Task<ApiResult<Shared.Responses.PagedResult<ComplianceAssessmentInstanceResponse>>> GetAssessmentsByTypeAsync(GetAssessmentsByTypeRequest request);
        /// <summary>
        /// Returns the same detail shape as GetAssessmentInstanceAsync, so the caller gets the new
        /// instance without a second read.
        /// </summary>
        Task<ApiResult<ComplianceAssessmentDetailResponse>> StartNewAssessmentAsync(CreateAssessmentInstanceRequest request);
        Task<ApiResult<ComplianceAssessmentDetailResponse>> GetAssessmentInstanceAsync(Guid instanceId);
        Task<ApiResult<ComplianceAssessmentTemplateResponse>> GetAssessmentTemplateAsync(Guid templateId);
        Task<ApiResult<TemplateQuestionsResponse>> GetTemplateQuestionsAsync(Guid templateId);
        Task<ApiResult> SubmitAssessmentAsync(SubmitComplianceAssessmentRequest request);
        Task<ApiResult<AssessmentReportResponse>> GetAssessmentReportAsync(Guid instanceId);
        Task<ApiResult<System.Collections.Generic.ICollection<GapSummaryResponse>>> GetGapSummaryAsync(Guid instanceId);
        Task<ApiResult<System.Collections.Generic.ICollection<RemediationListItemResponse>>> GetRemediationListAsync(Guid instanceId);
        Task<ApiResult> MarkAsAnnualSRAAsync(Guid instanceId);
        /// <summary>
        /// The result tuple carries raw bytes plus the file name and content type a caller needs to
        /// send the export as a download, and the format string picks the output.
        /// </summary>
        Task<ApiResult<(byte[] Content, string FileName, string ContentType)>> ExportAssessmentReportAsync(Guid instanceId, string format);
        /// <summary>
        /// Unlike GetAssessmentInstanceAsync, it returns its own ContinueAssessmentResponse shape.
        /// </summary>
        Task<ApiResult<ContinueAssessmentResponse>> ContinueAssessmentAsync(Guid instanceId);
    }
}
