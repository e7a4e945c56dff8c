/*
 * Base for the admin training endpoints: each protected Core method passes its route input and the
 * category from Type to IAdminTrainingService, then turns the returned result into an HTTP
 * response with ToActionResult. A derived controller supplies Type and exposes routes that call
 * these methods, so one set of service calls serves every training category. The service is the
 * only state, set once in the constructor and shared by all actions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.PublicApi.Extensions;
using elralin.Shared.Enums.Training;

namespace elralin.PublicApi.Controllers.AdminControllers.TrainingControllers;

[ApiVersion("1.0")]
[ApiController]
[Authorize]
public abstract class AdminTrainingControllerBase : ControllerBase
{
    protected readonly IAdminTrainingService TrainingService;

    /// <summary>
    /// Each derived controller fixes this category, and every Core method passes it to the service
    /// except DownloadAttestationPdfCore.
    /// </summary>
    protected abstract TrainingCategoryEnum Type { get; }

    protected AdminTrainingControllerBase(IAdminTrainingService trainingService)
    {
        TrainingService = trainingService;
    }

    /// <summary>
    /// Each expression-bodied Core method awaits one service call and hands its result to
    /// ToActionResult, which builds the response for both success and failure.
    /// </summary>
    protected async Task<IActionResult> CreateTrainingCore(CreateTrainingRequest request) 
        => (await TrainingService.CreateAsync(request, Type)).ToActionResult();

    protected async Task<IActionResult> UploadTrainingCore(UploadTrainingRequest request) 
        => (await TrainingService.UploadTrainingAsync(request, Type)).ToActionResult();

    protected async Task<IActionResult> AssignTrainingCore(AssignTrainingRequest request) 
        => (await TrainingService.AssignTrainingAsync(request, Type)).ToActionResult();

    protected async Task<IActionResult> UpdateTrainingReminderCore(UpdateTrainingReminderRequest request) 
        => (await TrainingService.UpdateTrainingReminderSettingAsync(request, Type)).ToActionResult();

    /// <summary>
    /// The service takes Type first here, unlike the other calls, and the request type comes from
    /// the Application.Requests namespace rather than the training requests one.
    /// </summary>
    protected async Task<IActionResult> GetAttestationResultCore(Guid id, Application.Requests.GetAttestationRequest request) 
        => (await TrainingService.GetAttestationResultAsync(Type, id, request)).ToActionResult();

    protected async Task<IActionResult> DownloadAttestationPdfCore(Guid assignedTrainingId)
    {
        // Only the assigned training id is sent, with no category.
        var result = await TrainingService.DownloadAttestationPdfAsync(assignedTrainingId);
        // On failure the result goes through ToActionResult like every other action, so no PDF is
        // built.
        if (!result.IsSuccess) return result.ToActionResult();
        // On success the PDF bytes are sent as a file with content type application/pdf and the
        // name supplied by the service.
        return File(result.Value.PdfBytes, "application/pdf", result.Value.FileName);
    }

    protected async Task<IActionResult> GetTrainingReminderSettingsCore(Guid trainingId)
        => (await TrainingService.FetchTrainingReminderSettingsAsync(trainingId, Type)).ToActionResult();

    protected async Task<IActionResult> LinkKnowledgeAssessmentCore(LinkKnowledgeAssessmentRequest request) 
        => (await TrainingService.LinkKnowledgeAssessmentAsync(request, Type)).ToActionResult();

    protected async Task<IActionResult> GetTrainingsCore(GetAllTrainingRequest request) 
        => (await TrainingService.GetAllAsync(request, Type)).ToActionResult();

    protected async Task<IActionResult> GetTrainingHistoryCore(GetAllTrainingHistoryRequest request) 
        => (await TrainingService.GetAllHistoryAsync(request, Type)).ToActionResult();

    protected async Task<IActionResult> GetTrainingByIdCore(Guid id) 
        => (await TrainingService.GetByIdAsync(id, Type)).ToActionResult();

    protected async Task<IActionResult> GetTrainingHistoryByIdCore(Guid id) 
        => (await TrainingService.GetHistoryByIdAsync(id, Type)).ToActionResult();

    protected async Task<IActionResult> GetTrainingByIdForEditScenarioCore(Guid id) 
        => (await TrainingService.GetTrainingByIdForEditScenarioAsync(id, Type)).ToActionResult();

    protected async Task<IActionResult> UpdateTrainingCore(Guid id, UpdateTrainingRequest request) 
        => (await TrainingService.UpdateTrainingAsync(id, request, Type)).ToActionResult();

    protected async Task<IActionResult> ArchiveTrainingCore(Guid id) 
        => (await TrainingService.ArchiveTrainingAsync(id, Type)).ToActionResult();

    protected async Task<IActionResult> DeleteTrainingCore(Guid id) 
        => (await TrainingService.DeleteTrainingAsync(id, Type)).ToActionResult();

    protected async Task<IActionResult> RecoverTrainingCore(Guid id) 
        => (await TrainingService.RecoverTrainingAsync(id, Type)).ToActionResult();

    /// <summary>
    /// The same id and request reach two service calls: the one here returns assessments with
    /// version data, the one below without.
    /// </summary>
    protected async Task<IActionResult> GetAssessmentsWithVersionCore(GetAllTrainingAssessmentRequest request, Guid id) 
        => (await TrainingService.GetAssessmentsWithVersionAsync(request, id, Type)).ToActionResult();

    protected async Task<IActionResult> GetAssessmentsCore(GetAllTrainingAssessmentRequest request, Guid id) 
        => (await TrainingService.GetAssessmentsAsync(request, id, Type)).ToActionResult();

    /// <summary>
    /// Progress records are read for one training id, with paging or filters taken from the
    /// request.
    /// </summary>
    protected async Task<IActionResult> GetProgressRecordsCore(GetAllTrainingProgressRequest request, Guid id) 
        => (await TrainingService.GetProgressRecordsAsync(request, id, Type)).ToActionResult();
}
