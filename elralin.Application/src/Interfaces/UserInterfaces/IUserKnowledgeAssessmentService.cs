/*
 * Declares the user side of knowledge assessments: a paged listing, a single assessment by id,
 * submitting answers, and reading the result detail for an assessment.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests.UserRequests.UserKnowldege;
using elralin.Application.Responses.UserResponses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.UserInterfaces;


public interface IUserKnowledgeAssessmentService : IAppService
{
    Task<ApiResult<Shared.Responses.PagedResult<UserKnowledgeAssessmentListResponse>>> GetAllAsync(GetAllKnowledgeAssessmentRequest request);
    Task<ApiResult<UserKnowledgeAssessmentDetailResponse>> GetByIdAsync(Guid assessmentId);
    Task<ApiResult<PostAssessmentResponse>> SubmitAssessmentResponseAsync(SubmitAssessmentRequest request);
    /// <summary>
    /// Keyed by assessment id like GetByIdAsync, whereas submission identifies its assessment only
    /// through SubmitAssessmentRequest.
    /// </summary>
    Task<ApiResult<UserKnowledgeAssessmentResultDetailResponse>> GetResultDetailAsync(Guid assessmentId);
}
