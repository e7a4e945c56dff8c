/*
 * Exposes the Policies category of the user's trainings as HTTP endpoints under
 * api/user/trainings/policies. The framework routes and binds each request and HasPermission
 * checks it. The action then returns the Task from the corresponding Core method in
 * UserTrainingControllerBase. The injected IUserTrainingService belongs to that base. This class
 * adds only a route prefix and the Type override, and its action set, paths and permissions are
 * the same as UserHippaPolicyTrainingsController's.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using static Microsoft.AspNetCore.Http.StatusCodes;

namespace elralin.PublicApi.Controllers.UserControllers.UserTrainings
{
    /// <summary>
    /// Action templates append to this prefix. For example, POST
    /// api/user/trainings/policies/start-assessment reaches StartModuleTrainingAsync.
    /// </summary>
    [Route("api/user/trainings/policies")]
    public class UserPolicyTrainingsController : UserTrainingControllerBase
    {
        /// <summary>
        /// Nothing is stored in this class; the service goes to the base constructor, where the
        /// Core methods use it.
        /// </summary>
        public UserPolicyTrainingsController(
            IUserTrainingService trainingService)
            : base(trainingService)
        {
        }

        /// <summary>
        /// Gives the base the Policies category. This override and the route prefix are the only
        /// lines that differ from the HippaPolicies controller.
        /// </summary>
        protected override TrainingCategoryEnum Type => TrainingCategoryEnum.Policies;

        /// <summary>
        /// Query-string values fill GetAllUserTrainingRequest. The listed 200 and 500 types feed
        /// API metadata only and do not constrain what is returned.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<PagedResult<UserTrainingListResponse>>), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> GetTrainings([FromQuery] GetAllUserTrainingRequest request)
        {
            // There is no async/await here, so the caller gets the base Task itself, with its
            // result or exception unchanged.
            return GetTrainingsCore(request);
        }

        /// <summary>
        /// Because of the guid constraint, only a GUID-shaped segment binds to id, which keeps
        /// literal routes like analytics from being captured here.
        /// </summary>
        [HttpGet("{id:guid}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<UserTrainingDetailResponse>), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> GetTrainingById(Guid id)
        {
            return GetTrainingByIdCore(id);
        }

        /// <summary>
        /// Nothing from the request is forwarded, so scoping of the analytics is decided entirely
        /// in GetTrainingAnalyticsCore.
        /// </summary>
        [HttpGet("analytics")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<UserTrainingAnalyticsResponse>), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> GetTrainingAnalytics()
        {
            return GetTrainingAnalyticsCore();
        }

        /// <summary>
        /// Without a binding-source attribute, the request model's source is left to the
        /// framework's inference for complex types.
        /// </summary>
        [HttpPost("post-assessment")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<PostTrainingResponse>), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> PostTrainingAsync(PostTrainingAssessmentResult request)
        {
            return PostTrainingAsyncCore(request);
        }

        /// <summary>
        /// This model is bound from form fields because of [FromForm], while the neighbouring
        /// assessment posts carry none.
        /// </summary>
        [HttpPost("mark-module-as-completed")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> MarkModuleAsCompletedAsync([FromForm] MarkModuleAsCompletedRequest request)
        {
            return MarkModuleAsCompletedAsyncCore(request);
        }

        [HttpPost("start-assessment")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> StartModuleTrainingAsync(PostTrainingStartedRequest request)
        {
            return StartModuleTrainingAsyncCore(request);
        }

        /// <summary>
        /// Paired with start-assessment above; only the route, request type and target Core method
        /// differ.
        /// </summary>
        [HttpPost("start-main-assessment")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> StartTrainingAssignedAssessmentAsync(PostTrainingAssessmentStartedRequest request)
        {
            return StartTrainingAssignedAssessmentAsyncCore(request);
        }

        /// <summary>
        /// The action's body limit is 300 * 1024 * 1024 = 314,572,800 bytes, above the server
        /// default. A request with a content type other than multipart/form-data is not matched to
        /// it.
        /// </summary>
        [HttpPost("mark-training-as-completed")]
        [RequestSizeLimit(300 * 1024 * 1024)]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> MarkTrainingAsCompletedAsync([FromForm] MarkedAsCompleteTrainingRequest request)
        {
            return MarkTrainingAsCompletedAsyncCore(request);
        }

        /// <summary>
        /// A segment that is not a GUID fails the guid constraint, so this route does not match it.
        /// </summary>
        [HttpGet("{assignedTrainingId:guid}/attempts")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<List<UserTrainingAttemptResponse>>), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> GetAttempts(Guid assignedTrainingId)
        {
            return GetAttemptsCore(assignedTrainingId);
        }

        /// <summary>
        /// This is the only action in this controller that lists a 400 outcome alongside 404 and
        /// 500.
        /// </summary>
        [HttpPost("{assignedTrainingId:guid}/start-expired-retake")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.view")]
        public Task<IActionResult> StartExpiredRetake(Guid assignedTrainingId)
        {
            return StartExpiredRetakeCore(assignedTrainingId);
        }

        /// <summary>
        /// {trainingId} carries no guid constraint, so every segment reaches this action and
        /// non-GUID text fails binding to the Guid parameter. This and the two PDF actions below
        /// check the download permission instead of view.
        /// </summary>
        [HttpGet("download-certificate/{trainingId}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<TrainingCertificateDownloadResponse>), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [Consumes("application/json")]
        [HasPermission("my-training.policies.download")]
        public Task<IActionResult> DownloadCertificateAsync(Guid trainingId)
        {
            return DownloadCertificateAsyncCore(trainingId);
        }

        /// <summary>
        /// Declaring application/pdf and application/json matches a 200 documented as a file and
        /// 404 or 500 documented as ApiResponse.
        /// </summary>
        [HttpGet("download-attestation/{assignedTrainingId:guid}")]
        [Produces("application/pdf", "application/json")]
        [ProducesResponseType(typeof(FileResult), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.download")]
        public Task<IActionResult> DownloadAttestationPdf(Guid assignedTrainingId)
        {
            return DownloadAttestationPdfCore(assignedTrainingId);
        }

        /// <summary>
        /// When the replaceCloudFile query value is absent, the parameter default gives false. With
        /// ?replaceCloudFile=true, true is handed to DownloadTrainingPdfCore.
        /// </summary>
        [HttpGet("download-training/{assignedTrainingId:guid}")]
        [Produces("application/pdf", "application/json")]
        [ProducesResponseType(typeof(FileResult), Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), Status500InternalServerError)]
        [HasPermission("my-training.policies.download")]
        public Task<IActionResult> DownloadTrainingPdf(Guid assignedTrainingId, [FromQuery] bool replaceCloudFile = false)
        {
            return DownloadTrainingPdfCore(assignedTrainingId, replaceCloudFile);
        }
    }
}
