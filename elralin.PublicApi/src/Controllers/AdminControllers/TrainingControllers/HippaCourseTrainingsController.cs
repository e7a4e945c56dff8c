/*
 * Exposes the admin HTTP endpoints for HIPAA course trainings under api/trainings/hippa-courses,
 * and every action is a one-line forward of its bound route id, query, JSON body or form data to a
 * matching Core method inherited from AdminTrainingControllerBase, which receives the
 * IAdminTrainingService through the primary constructor. The class adds no logic of its own beyond
 * routing, binding, size limits, documented response types and permission gates. [Authorize]
 * requires an authenticated caller on every action, and each HasPermission string then narrows
 * access: create and upload need the create permission, delete needs the delete permission, other
 * writes need update, and reads need view. The multipart endpoints accept bodies up to 300 * 1024
 * * 1024 = 314,572,800 bytes.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces.TrainingInterfaces;
using elralin.Application.Requests;
using elralin.Application.Requests.AdminRequests.TrainingRequests;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;
using elralin.Shared.Enums.Training;

namespace elralin.PublicApi.Controllers.AdminControllers.TrainingControllers;


/// <summary>
/// Manage Courses or HIPAA Trainings For Admins and Super Admins
/// </summary>
[Route("api/trainings/hippa-courses")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class HippaCourseTrainingsController(IAdminTrainingService trainingService)
    : AdminTrainingControllerBase(trainingService)
{
    /// <summary>
    /// Fixes this controller's training category to HippaCourses. No action in this class passes a
    /// category to its Core method; each sends only ids and request objects, so this
    /// expression-bodied override is the only place here where the course category is named, and it
    /// yields the same value on every read. Changing it would leave every route, permission string
    /// and summary in this class unchanged while naming a different category, so route prefix,
    /// permissions and this value have to be kept consistent by hand.
    /// </summary>
    protected override TrainingCategoryEnum Type => TrainingCategoryEnum.HippaCourses;

    /// <summary>
    /// Create a new course training
    /// </summary>
    /// <param name="request">Form data including attachment file and training details</param>
 
    [HttpPost]
    [RequestSizeLimit(300 * 1024 * 1024)]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.create")]
    public async Task<IActionResult> CreateTraining([FromForm] CreateTrainingRequest request)
        => await CreateTrainingCore(request);

    /// <summary>
    /// Upload an existing course training
    /// </summary>
    [HttpPost("upload")]
    [RequestSizeLimit(300 * 1024 * 1024)]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.create")]
    public async Task<IActionResult> UploadTraining([FromForm] UploadTrainingRequest request)
        => await UploadTrainingCore(request);

    /// <summary>
    /// Assigns a course training by forwarding the JSON AssignTrainingRequest to
    /// AssignTrainingCore. It is gated by the update permission rather than create, so an admin who
    /// may create courses but not update them cannot assign them. The literal "assign" segment sits
    /// beside the POST routes at the root and at "upload", and the three are told apart only by
    /// that segment. Unlike the multipart create, upload and update actions, there is no
    /// RequestSizeLimit attribute, so the server's default request body limit applies here.
    /// </summary>
    [HttpPost("assign")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.update")]
    public async Task<IActionResult> AssignTraining([FromBody] AssignTrainingRequest request)
   => await AssignTrainingCore(request);

    /// <summary>
    /// Changes a training's reminder configuration through a POST with a JSON body, forwarded
    /// unchanged to UpdateTrainingReminderCore and gated by the update permission. Its read
    /// counterpart is GET reminder-settings/{trainingId}, whose route has no :guid constraint,
    /// unlike the other id routes in this class. There a value that is not a Guid still matches the
    /// route, fails model binding, and because of [ApiController] gets the automatic 400 response
    /// instead of a 404 route miss. Any change to the request's shape therefore also has to be
    /// matched by what that settings endpoint returns.
    /// </summary>
    [HttpPost("update-training-reminder")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.update")]
    public async Task<IActionResult> UpdateTrainingReminder([FromBody] UpdateTrainingReminderRequest request)
  => await UpdateTrainingReminderCore(request);

    /// <summary>
    /// Get detailed attestation result for a specific user training record
    /// </summary>
    [HttpGetAttribute("attestation/{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Application.Responses.UserResponses.UserTrainingAssessmentRecordResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.view")]
    public async Task<IActionResult> GetAttestationResultAsync(Guid id, [FromQuery] GetAttestationRequest request)
     => await GetAttestationResultCore(id, request);

    /// <summary>
    /// Get Reminder Settings of Training.
    /// </summary>
    [HttpGet("reminder-settings/{trainingId}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.AdminResponses.TrainingResponses.TrainingListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.view")]
    public async Task<IActionResult> GetTrainingReminderSettings(Guid trainingId)
     => await GetTrainingReminderSettingsCore(trainingId);

    /// <summary>
    /// Link a Knowledge Assessment to a Training for automatic assignment
    /// </summary>
    [HttpPost("link-knowledge-assessment")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.update")]
    public async Task<IActionResult> LinkKnowledgeAssessment([FromBody] LinkKnowledgeAssessmentRequest request)
     => await LinkKnowledgeAssessmentCore(request);

    /// <summary>
    /// Get all course trainings with filtering
    /// </summary>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.AdminResponses.TrainingResponses.TrainingListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.view")]
    public async Task<IActionResult> GetTrainings([FromQuery] GetAllTrainingRequest request)
     => await GetTrainingsCore(request);

    /// <summary>
    /// Get course training by ID
    /// </summary>
    [HttpGet("{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Application.Responses.AdminResponses.TrainingResponses.TrainingDetailResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.view")]
    public async Task<IActionResult> GetTrainingById(Guid id)
 => await GetTrainingByIdCore(id);

    /// <summary>
    /// Get course training details for edit scenario
    /// </summary>
    [HttpGet("{id:guid}/edit-details")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Application.Responses.AdminResponses.TrainingResponses.TrainingDetailResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.view")]
    public async Task<IActionResult> GetTrainingByIdForEditScenarioAsync(Guid id)
        => await GetTrainingByIdForEditScenarioCore(id);

    /// <summary>
    /// Update a course training
    /// </summary>
    /// <param name="id">Training ID</param>
    /// <param name="request">Update data including optional file upload</param>
    [HttpPut("{id:guid}")]
    [RequestSizeLimit(300 * 1024 * 1024)]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.update")]
    public async Task<IActionResult> UpdateTraining(Guid id, [FromForm] UpdateTrainingRequest request)
     => await UpdateTrainingCore(id, request);

    /// <summary>
    /// Archive a course training
    /// </summary>
    [HttpPut("archive/{id:guid}")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.update")]
    public async Task<IActionResult> ArchiveTraining(Guid id)
    => await ArchiveTrainingCore(id);

    /// <summary>
    /// Delete a course training
    /// </summary>
    [HttpDelete("{id:guid}")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.delete")]
    public async Task<IActionResult> DeleteTraining(Guid id)
 => await DeleteTrainingCore(id);

    /// <summary>
    /// Recover an archived course training
    /// </summary>
    [HttpPatch("{id:guid}/recover")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.update")]
    public async Task<IActionResult> RecoverTraining(Guid id)
=> await RecoverTrainingCore(id);

    /// <summary>
    /// Get all assessments for a specific course training
    /// </summary>
    [HttpGet("{id:guid}/assessments")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.AdminResponses.TrainingResponses.AdvanceTrainingAssessmentListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.view")]
    public async Task<IActionResult> GetTrainingAssessments([FromQuery] GetAllTrainingAssessmentRequest request, Guid id)
        => await GetAssessmentsCore(request, id);

    /// <summary>
    /// Get progress records for a specific course training
    /// </summary>
    [HttpGet("{id:guid}/progress")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.AdminResponses.TrainingResponses.TrainingProgressListResponse>>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("training-management.courses.general.view")]
    public async Task<IActionResult> GetTrainingProgress([FromQuery] GetAllTrainingProgressRequest request, Guid id)
        => await GetProgressRecordsCore(request, id);
}
