/*
 * Declares the user-side training flow across categories. It covers listing, detail and analytics;
 * starting a module or an assigned assessment; and marking modules, uploaded contents and the
 * whole training complete. It also covers posting assessment results, downloading certificate,
 * attestation and training PDFs, video subtitles, expired retakes, and attempt history. Every
 * member takes a TrainingCategoryEnum: GetAllAsync and GetByIdAsync put it last, and the rest put
 * it first.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Application.Responses.UserResponses;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.UserInterfaces;


/// <summary>
/// Service-level interface for Mandatory Training (User-side).
/// </summary>
public interface IUserTrainingService : IAppService
{
    Task<ApiResult<Shared.Responses.PagedResult<UserTrainingListResponse>>> GetAllAsync(GetAllUserTrainingRequest request, TrainingCategoryEnum type);
    Task<ApiResult<UserTrainingDetailResponse>> GetByIdAsync(Guid id, TrainingCategoryEnum type);
    Task<ApiResult<UserTrainingAnalyticsResponse>> GetAnalyticsAsync(TrainingCategoryEnum type);
    Task<ApiResult> StartModuleTrainingAsync(TrainingCategoryEnum type, PostTrainingStartedRequest request);
    Task<ApiResult> StartTrainingAssignedAssessmentAsync(TrainingCategoryEnum type, PostTrainingAssessmentStartedRequest request);
    Task<ApiResult> MarkModuleAsCompletedAsync(TrainingCategoryEnum type, MarkModuleAsCompletedRequest request);


    Task<ApiResult<UserMarkTrainingAsCompleteResponse>> MarkTrainingAsCompletedAsync(TrainingCategoryEnum type, MarkedAsCompleteTrainingRequest request);
    Task<ApiResult<PostTrainingResponse>> PostTraingAssesssmentResult(TrainingCategoryEnum type, PostTrainingAssessmentResult request);
    /// <summary>
    /// Keyed by trainingId, whereas the attestation and training PDF downloads take an
    /// assignedTrainingId.
    /// </summary>
    Task<ApiResult<TrainingCertificateDownloadResponse>> DownloadCertificateAsync(TrainingCategoryEnum type, Guid trainingId);
    Task<ApiResult<AttestationPdfDownloadResponse>> DownloadAttestationPdfAsync(TrainingCategoryEnum type, Guid assignedTrainingId);
    /// <summary>
    /// replaceCloudFile is optional and defaults to false, so callers may pass only the category
    /// and the id.
    /// </summary>
    Task<ApiResult<TrainingPdfDownloadResponse>> DownloadTrainingPdfAsync(
        TrainingCategoryEnum type,
        Guid assignedTrainingId,
        bool replaceCloudFile = false);

    /// <summary>
    /// Needs both the content id and the attachment id after the category, in that order; swapping
    /// the two Guids still compiles.
    /// </summary>
    Task<ApiResult<UserVideoSubtitlesResponse>> GetVideoSubtitleAsync(TrainingCategoryEnum type, Guid contentId, Guid attachmentId);

    Task<ApiResult> TrainingContentsCompletionAsync(TrainingCategoryEnum type, MarkUploadedContentAsCompletedRequest request);
    /// <summary>
    /// Takes the assigned training id directly rather than a request object.
    /// </summary>
    Task<ApiResult> StartExpiredRetakeAsync(TrainingCategoryEnum type, Guid assignedTrainingId);
    Task<ApiResult<List<UserTrainingAttemptResponse>>> GetAttemptsAsync(TrainingCategoryEnum type, Guid assignedTrainingId);
    



}
