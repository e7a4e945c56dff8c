/*
 * Exposes the procedures category of admin training management as thin HTTP actions over helpers
 * inherited from AdminTrainingControllerBase. Each action binds its input from a multipart form, a
 * JSON body, the query string or a GUID route value, awaits the matching Core helper, and returns
 * that helper's IActionResult unchanged. The only state this class supplies is the injected
 * training service, passed straight to the base, and the Type override fixed to Procedures. Every
 * call needs an authenticated caller plus one of four permission strings under
 * training-management.procedures: view, create, update or delete.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.Application.Responses.AdminResponses.TrainingResponses;
using elralin.Application.Responses.UserResponses;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;

namespace elralin.PublicApi.Controllers.AdminControllers.TrainingControllers;

/// <summary>
/// The route is a fixed literal rather than one built from the controller name, so renaming the
/// class leaves every URL below unchanged.
/// </summary>
[Route("api/trainings/procedures")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class ProcedureTrainingsController : AdminTrainingControllerBase
{
    /// <summary>
    /// The service goes straight to the base constructor; this class keeps no field of its own and
    /// never calls the service directly.
    /// </summary>
    public ProcedureTrainingsController(IAdminTrainingService trainingService)
        : base(trainingService)
    {
    }

    /// <summary>
    /// No action here passes a category to its Core helper, so this override is the only place this
    /// controller contributes the Procedures category. A copy of this controller for another
    /// category would need to change this value, the route and every permission string together.
    /// </summary>
    protected override TrainingCategoryEnum Type => TrainingCategoryEnum.Procedures;

    #region Create Training

    /// <summary>
    /// Creates a new training with optional file upload (PDF, PowerPoint, or video)
    /// </summary>
    [HttpPost]
    [RequestSizeLimit(314_572_800)] // 300 MB limit for file uploads
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.create")]
    public async Task<IActionResult> CreateTraining([FromForm] CreateTrainingRequest request)
    {
        // The Core helper already returns a finished IActionResult, so no ToActionResult
        // conversion happens here, unlike in the permissions controller.
        var result = await CreateTrainingCore(request);
        return result;
    }

    /// <summary>
    /// Uploads a new training with optional file upload (PDF, PowerPoint, or video).
    /// </summary>
    [HttpPost("upload")]
    [RequestSizeLimit(314_572_800)] // 300 MB limit for file uploads
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.create")]
    public async Task<IActionResult> UploadTraining([FromForm] UploadTrainingRequest request)
    {
        // This action shares the create permission and the 300 × 1,048,576 = 314,572,800-byte
        // request cap with CreateTraining. Only the bound request type and the Core helper differ.
        var result = await UploadTrainingCore(request);
        return result;
    }
    #endregion

    #region Assign and Update Training

    /// <summary>
    /// Assigns a training to multiple users
    /// </summary>
    [HttpPost("assign")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.update")]
    public async Task<IActionResult> AssignTraining([FromBody] AssignTrainingRequest request)
    {
        // Assigning changes an existing training, so it is gated on update rather than create.
        var result = await AssignTrainingCore(request);
        return result;
    }

    /// <summary>
    /// Updates the reminder settings for a training
    /// </summary>
    [HttpPost("update-training-reminder")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.update")]
    public async Task<IActionResult> UpdateTrainingReminder([FromBody] UpdateTrainingReminderRequest request)
    {
        // Although this changes data, it is a POST on a literal path rather than a PUT on an id,
        // so any training it targets can only be named in the JSON body.
        var result = await UpdateTrainingReminderCore(request);
        return result;
    }

    /// <summary>
    /// Retrieves the Attestation Result for a specific assessment.
    /// </summary>
    [HttpGet("attestation/{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<UserTrainingAssessmentRecordResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetAttestationResultAsync(Guid id, [FromQuery] GetAttestationRequest request)
    {
        // id comes from the GUID-constrained route, and GetAttestationRequest is filled from
        // query-string properties. A non-GUID segment matches no route at all, so the caller gets
        // 404 from routing and this method never runs.
        var result = await GetAttestationResultCore(id, request);
        return result;
    }

    /// <summary>
    /// Downloads the PDF attestation document for a completed training.
    /// </summary>
    [HttpGet("attestation/download/{assignedTrainingId:guid}")]
    [Produces("application/pdf", "application/json")]
    [ProducesResponseType(typeof(FileResult), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> DownloadAttestationPdfAsync(Guid assignedTrainingId)
    {
        // Two content types are declared: a successful download is a PDF file, while the 404 and
        // 500 cases are JSON ApiResponse bodies, so clients must check the status before reading
        // the body.
        var result = await DownloadAttestationPdfCore(assignedTrainingId);
        return result;
    }
    #endregion

    #region Get Trainings

    /// <summary>
    /// Retrieves the reminder settings for a specific training.
    /// </summary>
    [HttpGet("reminder-settings/{trainingId}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<TrainingListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainingReminderSettings(Guid trainingId)
    {
        // trainingId has no :guid constraint, so a non-GUID segment still matches this route and
        // then fails binding. [ApiController] answers that with 400, instead of the routing 404
        // that the constrained routes give.
        var result = await GetTrainingReminderSettingsCore(trainingId);
        return result;
    }

    /// <summary>
    /// Links an assessment to a training's knowledge check attempt
    /// </summary>
    [HttpPost("link-knowledge-assessment")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.update")]
    public async Task<IActionResult> LinkKnowledgeAssessment(
        [FromBody] LinkKnowledgeAssessmentRequest request)
    {
        // Linking edits an existing training, so it needs the update permission rather than view,
        // even though it sits in the Get Trainings region.
        var result = await LinkKnowledgeAssessmentCore(request);
        return result;
    }

    /// <summary>
    /// Retrieves a list of training categorized as Procedure Approval.
    /// </summary>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<TrainingListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainings([FromQuery] GetAllTrainingRequest request)
    {
        // Paging and filter values come from GetAllTrainingRequest's query-string properties. The
        // bare route carries no id, so it cannot collide with the {id:guid} routes.
        var result = await GetTrainingsCore(request);
        return result;
    }

    /// <summary>
    /// Retrieves a list of training categorized as Procedure Approval for the requested version.
    /// </summary>
    [HttpGet("history")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<TrainingListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainingHistory([FromQuery] GetAllTrainingHistoryRequest request)
    {
        // The literal history segment is matched here, and the :guid constraint on the other
        // routes keeps "history" from ever binding as an id.
        var result = await GetTrainingHistoryCore(request);
        return result;
    }

    /// <summary>
    /// Retrieves detailed information about a specific training by its unique identifier.
    /// </summary>
    [HttpGet("{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<TrainingDetailResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainingById(Guid id)
    {
        // A non-GUID id is rejected with 404 by routing before this runs; a well-formed GUID that
        // names no training is left to the helper.
        var result = await GetTrainingByIdCore(id);
        return result;
    }

    /// <summary>
    /// Retrieves detailed information about a specific training for requested version.
    /// </summary>
    [HttpGet("history/{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<TrainingDetailResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainingHistoryById(Guid id)
    {
        // This shares the view permission with the current-version read; only the history prefix
        // sends a GUID here instead of to GetTrainingById.
        var result = await GetTrainingHistoryByIdCore(id);
        return result;
    }

    /// <summary>
    /// This takes the same id as GetTrainingById with a trailing edit-details segment, but reads
    /// through a separate Core helper, so the two responses can differ even though both are
    /// declared as TrainingDetailResponse. Only the view permission is needed.
    /// </summary>
    [HttpGet("{id:guid}/edit-details")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<TrainingDetailResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainingByIdForEditScenarioAsync(Guid id)
    {
        var result = await GetTrainingByIdForEditScenarioCore(id);
        return result;
    }
    #endregion

    #region Update and Delete Training

    /// <summary>
    /// Updates training information with optional file upload (PDF, PowerPoint, or video)
    /// </summary>
    [HttpPut("{id:guid}")]
    [RequestSizeLimit(314_572_800)] // 300 MB limit
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.update")]
    public async Task<IActionResult> UpdateTraining(
        Guid id,
        [FromForm] UpdateTrainingRequest request)
    {
        // id comes from the route and everything else from the multipart form, under the same
        // 314,572,800-byte cap as creation.
        var result = await UpdateTrainingCore(id, request);
        return result;
    }

    /// <summary>
    /// Archives a specific training by its unique identifier.
    /// </summary>
    [HttpPut("archive/{id:guid}")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.update")]
    public async Task<IActionResult> ArchiveTraining(Guid id)
    {
        // Archiving is gated on update, not delete, and binds only the route id; no body is read.
        var result = await ArchiveTrainingCore(id);
        return result;
    }

    /// <summary>
    /// Deletes a specific training by its unique identifier.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.delete")]
    public async Task<IActionResult> DeleteTraining(Guid id)
    {
        // This is the only action that needs the delete permission; recovery below needs just
        // update.
        var result = await DeleteTrainingCore(id);
        return result;
    }

    /// <summary>
    /// Recovers a specific training by its unique identifier.
    /// </summary>
    [HttpPatch("{id:guid}/recover")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.update")]
    public async Task<IActionResult> RecoverTraining(Guid id)
    {
        // Recovery is gated on update, the same permission as archiving, so any caller who can
        // archive a training can also recover it.
        var result = await RecoverTrainingCore(id);
        return result;
    }
    #endregion

    #region Progress and Assessment Management

    /// <summary>
    /// Retrieves a list of assessments for a specific training's versioned progress.
    /// </summary>
    [HttpGet("{id:guid}/versionedAssessments")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<AdvanceTrainingAssessmentListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainingAssessments(
        [FromQuery] GetAllTrainingAssessmentRequest request,
        Guid id)
    {
        // request binds from the query string and id from the route. The parameter order differs
        // from the other id-taking actions, but binding goes by name, so the order has no effect.
        var result = await GetAssessmentsWithVersionCore(request, id);
        return result;
    }

    /// <summary>
    /// Retrieves a list of training progress records for the specified training.
    /// </summary>
    [HttpGet("{id:guid}/progress")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<TrainingProgressListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.procedures.view")]
    public async Task<IActionResult> GetTrainingProgress(
        [FromQuery] GetAllTrainingProgressRequest request,
        Guid id)
    {
        // Binding works as in the assessments action: the route id picks the training, and
        // GetAllTrainingProgressRequest carries the paging for the returned PagedResult.
        var result = await GetProgressRecordsCore(request, id);
        return result;
    }
    #endregion
}
