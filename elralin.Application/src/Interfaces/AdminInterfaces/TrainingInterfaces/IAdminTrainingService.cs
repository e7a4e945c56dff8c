/*
 * Declares the admin training operations. These cover creating, uploading and assigning trainings;
 * reminder settings; attestation results and PDFs; linking knowledge assessments; current and
 * history listings; edit-time detail; and update, archive, delete and recover. Assessment,
 * progress and counter reads complete the set. Every member except DownloadAttestationPdfAsync and
 * GetCountersAsync takes a TrainingCategoryEnum, so a single service serves all categories, with
 * the category passed beside the request rather than inside it. Paged listings return the shared
 * PagedResult inside ApiResult.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Contracts;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.Profile;
using elralin.Application.Responses.UserResponses;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;

public interface IAdminTrainingService : IAppService
{
    Task<ApiResult> CreateAsync(CreateTrainingRequest request,TrainingCategoryEnum type);
    Task<ApiResult> UploadTrainingAsync(UploadTrainingRequest request, TrainingCategoryEnum type);
    Task<ApiResult> AssignTrainingAsync(AssignTrainingRequest request, TrainingCategoryEnum type);
    Task<ApiResult<ViewTrainingReminderResponse>> FetchTrainingReminderSettingsAsync(Guid trainingId, TrainingCategoryEnum type);
    Task<ApiResult> UpdateTrainingReminderSettingAsync(UpdateTrainingReminderRequest request, TrainingCategoryEnum type);
    /// <summary>
    /// Parameter order differs here: the category comes first, then the training id, then the
    /// request.
    /// </summary>
    Task<ApiResult<PagedResult<UserTrainingAssessmentRecordResponse>>> GetAttestationResultAsync(TrainingCategoryEnum type, Guid id, GetAttestationRequest request);
    /// <summary>
    /// Takes no category, unlike its neighbours, and returns the AttestationPdfDownloadResponse
    /// from the user responses namespace, the same type IUserTrainingService returns from its own
    /// attestation download.
    /// </summary>
    Task<ApiResult<Responses.UserResponses.AttestationPdfDownloadResponse>> DownloadAttestationPdfAsync(Guid assignedTrainingId);
    Task<ApiResult> LinkKnowledgeAssessmentAsync(LinkKnowledgeAssessmentRequest request, TrainingCategoryEnum type);
    Task<ApiResult<PagedResult<TrainingListResponse>>> GetAllAsync(GetAllTrainingRequest request, TrainingCategoryEnum type);
    Task<ApiResult<PagedResult<TrainingHistoryListResponse>>> GetAllHistoryAsync(GetAllTrainingHistoryRequest request, TrainingCategoryEnum type);
    Task<ApiResult<TrainingDetailResponse>> GetByIdAsync(Guid id, TrainingCategoryEnum type);    
    Task<ApiResult<TrainingDetailResponse>> GetHistoryByIdAsync(Guid id, TrainingCategoryEnum type);    

    /// <summary>
    /// Returns TrainingFullDetailResponse, while GetByIdAsync and GetHistoryByIdAsync both return
    /// TrainingDetailResponse.
    /// </summary>
    Task<ApiResult<TrainingFullDetailResponse>> GetTrainingByIdForEditScenarioAsync(Guid id, TrainingCategoryEnum type);
    Task<ApiResult> UpdateTrainingAsync(Guid id, UpdateTrainingRequest request, TrainingCategoryEnum type);
    Task<ApiResult> ArchiveTrainingAsync(Guid id, TrainingCategoryEnum type);
    Task<ApiResult> DeleteTrainingAsync(Guid id, TrainingCategoryEnum type);
    Task<ApiResult> RecoverTrainingAsync(Guid id, TrainingCategoryEnum type);
    /// <summary>
    /// The request comes before the id and the category comes last; GetAssessmentsWithVersionAsync
    /// and GetProgressRecordsAsync use the same order.
    /// </summary>
    Task<ApiResult<PagedResult<TrainingAssessmentListResponse>>> GetAssessmentsAsync(GetAllTrainingAssessmentRequest request, Guid id, TrainingCategoryEnum type);
    Task<ApiResult<PagedResult<TrainingAssessmentListWithVersionResponse>>> GetAssessmentsWithVersionAsync(GetAllTrainingAssessmentRequest request, Guid id, TrainingCategoryEnum type);

    Task<ApiResult<PagedResult<TrainingProgressListResponse>>> GetProgressRecordsAsync(GetAllTrainingProgressRequest request, Guid id, TrainingCategoryEnum type);
    /// <summary>
    /// Takes no category and no filter arguments.
    /// </summary>
    Task<ApiResult<CountersResponse>> GetCountersAsync();
}
