/*
 * Maps the procedure-category training endpoints, under a fixed route, onto the shared handlers of
 * UserTrainingControllerBase. Each action is a one-line delegate to a matching Core method, which
 * calls IUserTrainingService with the category supplied by the Type override. The class keeps no
 * state of its own beyond what the base holds. Listing, detail, analytics, attempt, start and
 * completion actions carry the view permission string, while the three download actions carry the
 * download permission string instead.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

using elralin.Application.Interfaces.UserInterfaces;
using elralin.PublicApi.ValidationAttributes;
using elralin.Application.Requests.AdminRequests;
using elralin.Application.Requests.UserRequests.UserTrainings;
using elralin.Application.Responses.UserResponses.UserTrainings;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Enums.Training;
using elralin.Shared.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using elralin.Application.Responses;

namespace elralin.PublicApi.Controllers.UserControllers.UserTrainings
{
    /// <summary>
    /// This is a literal route rather than [controller], so the URLs do not follow the class name
    /// and renaming the class leaves the paths unchanged.
    /// </summary>
    [Route("api/user/trainings/procedures")]
    public class UserProcedureTrainingsController : UserTrainingControllerBase
    {
        public UserProcedureTrainingsController(IUserTrainingService trainingService)
            : base(trainingService) { }

        /// <summary>
        /// Every Core method in the base reads this value. It therefore scopes every service call
        /// made through this controller to procedure trainings, and changing it would point all
        /// endpoints here at another category.
        /// </summary>
        protected override TrainingCategoryEnum Type => TrainingCategoryEnum.Procedures;

        /// <summary>
        /// Paging and filter values are bound from the query string into GetAllUserTrainingRequest.
        /// </summary>
        [HttpGet]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<PagedResult<UserTrainingListResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> GetTrainings([FromQuery] GetAllUserTrainingRequest request)
            => GetTrainingsCore(request);

        /// <summary>
        /// The guid constraint stops literal segments such as analytics from matching this
        /// template. As a result, GET analytics reaches GetTrainingAnalytics instead of being tried
        /// as an id.
        /// </summary>
        [HttpGet("{id:guid}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<UserTrainingDetailResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> GetTrainingById(Guid id)
            => GetTrainingByIdCore(id);

        /// <summary>
        /// This action takes no parameters, so the procedures category is the only input passed to
        /// the service.
        /// </summary>
        [HttpGet("analytics")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<UserTrainingAnalyticsResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> GetTrainingAnalytics()
            => GetTrainingAnalyticsCore();

        [HttpPost("post-assessment")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<PostTrainingResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> PostTrainingAsync(PostTrainingAssessmentResult request)
            => PostTrainingAsyncCore(request);

        /// <summary>
        /// The request is bound with [FromForm] and has no Consumes restriction, so both
        /// url-encoded and multipart form posts reach it.
        /// </summary>
        [HttpPost("mark-module-as-completed")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> MarkModuleAsCompletedAsync([FromForm] MarkModuleAsCompletedRequest request)
            => MarkModuleAsCompletedAsyncCore(request);

        /// <summary>
        /// The route name start-assessment differs from the service call it leads to,
        /// StartModuleTrainingAsync. Keep the two paired when renaming either one.
        /// </summary>
        [HttpPost("start-assessment")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> StartModuleTrainingAsync(PostTrainingStartedRequest request)
            => StartModuleTrainingAsyncCore(request);

        /// <summary>
        /// The route name start-main-assessment leads to StartTrainingAssignedAssessmentAsync with
        /// a PostTrainingAssessmentStartedRequest. Keep it distinct from start-assessment, which
        /// takes a different request type.
        /// </summary>
        [HttpPost("start-main-assessment")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> StartTrainingAssignedAssessmentAsync(PostTrainingAssessmentStartedRequest request)
            => StartTrainingAssignedAssessmentAsyncCore(request);

        /// <summary>
        /// Only multipart/form-data is accepted. The body size limit is raised to 314572800 bytes,
        /// which is 300 × 1024 × 1024, or 300 MiB, and a larger body is refused by the server while
        /// the form is read.
        /// </summary>
        [HttpPost("mark-training-as-completed")]
        [Produces("application/json")]
        [Consumes("multipart/form-data")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [RequestSizeLimit(314572800)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> MarkTrainingAsCompletedAsync([FromForm] MarkedAsCompleteTrainingRequest request)
            => MarkTrainingAsCompletedAsyncCore(request);

        /// <summary>
        /// The attempt list is keyed by the assignment id in the path, not by the training id.
        /// </summary>
        [HttpGet("{assignedTrainingId:guid}/attempts")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<List<UserTrainingAttemptResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> GetAttempts(Guid assignedTrainingId)
            => GetAttemptsCore(assignedTrainingId);

        /// <summary>
        /// This is the only action here that declares a 400 response, for when the service rejects
        /// the retake. The assignment id from the path is its sole input.
        /// </summary>
        [HttpPost("{assignedTrainingId:guid}/start-expired-retake")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.view")]
        public Task<IActionResult> StartExpiredRetake(Guid assignedTrainingId)
            => StartExpiredRetakeCore(assignedTrainingId);

        /// <summary>
        /// Unlike the guid-constrained routes, trainingId has no route constraint, so any segment
        /// matches this template and must then bind to a Guid. The id is a training id rather than
        /// an assignment id, and the result comes back as an ApiResponse rather than a raw file.
        /// </summary>
        [HttpGet("download-certificate/{trainingId}")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<TrainingCertificateDownloadResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.download")]
        public Task<IActionResult> DownloadCertificateAsync(Guid trainingId)
            => DownloadCertificateAsyncCore(trainingId);

        /// <summary>
        /// Both PDF and JSON are declared because the base handler returns raw PDF bytes on success
        /// and the service's error result otherwise.
        /// </summary>
        [HttpGet("download-attestation/{assignedTrainingId:guid}")]
        [Produces("application/pdf", "application/json")]
        [ProducesResponseType(typeof(FileResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.download")]
        public Task<IActionResult> DownloadAttestationPdf(Guid assignedTrainingId)
            => DownloadAttestationPdfCore(assignedTrainingId);

        /// <summary>
        /// replaceCloudFile defaults to false when the query string omits it, and it is passed
        /// unchanged to the service.
        /// </summary>
        [HttpGet("download-training/{assignedTrainingId:guid}")]
        [Produces("application/pdf", "application/json")]
        [ProducesResponseType(typeof(FileResult), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [HasPermission("my-training.procedures.download")]
        public Task<IActionResult> DownloadTrainingPdf(Guid assignedTrainingId, [FromQuery] bool replaceCloudFile = false)
            => DownloadTrainingPdfCore(assignedTrainingId, replaceCloudFile);
    }
}
