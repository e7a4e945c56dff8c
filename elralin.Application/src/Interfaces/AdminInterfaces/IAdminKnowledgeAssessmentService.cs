/*
 * Admin contract for knowledge assessments. It covers creating, assigning and editing them,
 * linking them to trainings and learning paths, paged listing, several detail views, attempt
 * results, and soft-style delete with recovery. Link and read operations are separate calls, so
 * linked trainings and learning paths are fetched on their own rather than with the assessment
 * detail.
 */
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.AdminRequests.KnowledgeAssessmentCreate;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.AdminResponses.KnowledgeAssessmentResponse;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;
using elralin.Shared.Responses;

namespace elralin.Application.Interfaces.AdminInterfaces
{
    public interface IAdminKnowledgeAssessmentService : IAppService
    {
        Task<ApiResult> CreateAsync(CreateKnowledgeAssessmentRequest request);


        Task<ApiResult> AssignAssessmentAsync(AssignAssessmentRequest request);

        Task<ApiResult> LinkWithTrainingAsync(LinkWithTrainingRequest request);
        /// <summary>
        /// Unlinking reuses the same LinkWithTrainingRequest type as linking, so both directions
        /// describe the pair the same way.
        /// </summary>
        Task<ApiResult> UnLinkWithTrainingAsync(LinkWithTrainingRequest request);
        Task<ApiResult> LinkLearningPathsAsync(LinkLearningPathsRequest request);

        Task<ApiResult<PagedResult<KnowledgeAssessmentListResponse>>> GetAllAsync(GetKnowledgeAssessmentsRequest request);

        /// <summary>
        /// Returns a list of version-level details for one id, whereas the edit getter below
        /// returns a single full detail.
        /// </summary>
        Task<ApiResult<List<KnowledgeAssessmentDetailWithVerisionResponse>>> GetByIdAsync(Guid id);

        Task<ApiResult<KnowledgeAssessmentFullDetailResponse>> GetByIdForEditAsync(Guid id);

        Task<ApiResult<List<KnowledgeAssessmentDetailTrainingResponse>>> GetAssessmentLinkedTrainingsAsync(Guid id);

        Task<ApiResult<List<KnowledgeAssessmentDetailLearningPathResponse>>> GetAssessmentLinkedLearningPathsAsync(Guid id);

        /// <summary>
        /// The id here is an attempt id, not an assessment id.
        /// </summary>
        Task<ApiResult<KnowledgeAssessmentResultResponse>> GetAssessmentResultByAttemptId(Guid id);

        Task<ApiResult> UpdateAsync(Guid id, UpdateKnowledgeAssessmentRequest request);
        /// <summary>
        /// This overload carries no payload, so whatever it changes is chosen by the implementation
        /// from the id alone.
        /// </summary>
        Task<ApiResult> UpdateAsync(Guid id);

        Task<ApiResult> DeleteAsync(Guid id);

        Task<ApiResult> RecoverAsync(Guid id);
    }
}
