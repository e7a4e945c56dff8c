/*
 * Exposes HTTP endpoints for compliance incidents: listing, creating and updating them,
 * reassigning them, beginning an investigation, breach assessment, compliance review, confirming
 * or revising a determination, closing, audit history, and per-incident breach notifications. Most
 * actions await one call on IIncidentService, IncidentNotificationTemplateService or
 * BreachNotificationService and turn the result into an HTTP response with ToActionResult. The
 * template and evidence-pack actions shape their own output instead, as raw HTML or a file
 * download. The form-based assessment and determination actions copy the route incident id into
 * the request, then re-read single form fields to set enum, boolean and date properties, with
 * ParseFactorEnum handling the sixteen factor answers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Services;
using elralin.Infrastructure.Data.Context;
using elralin.PublicApi.Models;
using elralin.PublicApi.Extensions;
using elralin.Shared.Enums.ComplianceManagement;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace elralin.PublicApi.Controllers.AdminControllers.Compliance
{
    /// <summary>
    /// The [controller] token resolves to the class name without its "Controller" suffix, so every
    /// action sits under api/Incidents. The class-level [Authorize] applies to each action below.
    /// [ApiController] makes the framework answer invalid model state, such as an unparsable route
    /// Guid, with a 400 before the action body runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class IncidentsController : ControllerBase
    {
        /// <summary>
        /// Main incident service; most actions here are a single await on it followed by
        /// ToActionResult.
        /// </summary>
        private readonly IIncidentService _incidentService;
        private readonly DatabaseContext _context;
        /// <summary>
        /// Produces the HTML letter, form and notice returned by the three notification-template
        /// endpoints.
        /// </summary>
        private readonly IncidentNotificationTemplateService _templateService;
        /// <summary>
        /// Backs the breach-notifications routes: listing them and, per notification id, editing
        /// settings and changing status.
        /// </summary>
        private readonly BreachNotificationService _breachNotificationService;
        /// <summary>
        /// Used only by GetAllIncidentsByFilter and Update, the two actions that wrap their service
        /// call in try/catch.
        /// </summary>
        private readonly ILogger<IncidentsController> _logger;

        /// <summary>
        /// All five dependencies come from dependency injection and are stored without checks, so a
        /// missing registration fails when the container builds the controller, before any action
        /// runs.
        /// </summary>
        public IncidentsController(
            IIncidentService incidentService,
            DatabaseContext context,
            IncidentNotificationTemplateService templateService,
            BreachNotificationService breachNotificationService,
            ILogger<IncidentsController> logger)
        {
            _incidentService = incidentService;
            _context = context;
            _templateService = templateService;
            _breachNotificationService = breachNotificationService;
            _logger = logger;
        }

        /// <summary>
        /// Properties of GetAllIncidentsRequest are bound from matching query-string parameters;
        /// the filtering itself is done by the service.
        /// </summary>
        [HttpGet("get-incidents-by-filter")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.ComplianceManagement.IncidentResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.ComplianceManagement.IncidentResponse>>), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetAllIncidentsByFilter([FromQuery] GetAllIncidentsRequest request)
        {
            // Any exception from the service is logged together with the request and turned into a
            // 500 with fixed text, so the exception message never reaches the caller from this
            // action.
            try
            {
                _logger.LogInformation("GetAllIncidentsByFilter called with request: {@Request}", request);
                
                var response = await _incidentService.GetAllIncidentsByFilter(request: request);
                
                // Only the success flag is logged here, not the returned list.
                _logger.LogInformation("GetAllIncidentsByFilter completed. Success: {IsSuccess}", response.IsSuccess);
                return response.ToActionResult();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Exception in GetAllIncidentsByFilter controller. Request: {@Request}, Message: {Message}, StackTrace: {StackTrace}", 
                    request, ex.Message, ex.StackTrace);
                return StatusCode(StatusCodes.Status500InternalServerError, ApiResponse.ResponseServerError("An internal error occurred while processing your request."));
            }
        }

        /// <summary>
        /// Bound from form fields. There is no try/catch, so an exception from CreateAsync leaves
        /// the action and is handled by whatever the request pipeline has configured.
        /// </summary>
        [HttpPost("create-Incident")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> Create([FromForm] CreateIncidentRequest request)
        {
            // Returns 400 with an ApiResponse body instead of calling the service. The same guard
            // opens Update, ReassignIncident and the three form-based determination actions.
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            elralin.Shared.Result.ApiResult response = await _incidentService.CreateAsync(request);
            return response.ToActionResult();
        }

        /// <summary>
        /// Because of [Consumes("multipart/form-data")], a request with another content type, such
        /// as JSON, is refused by the framework with 415 before this body runs.
        /// </summary>
        [HttpPut("update-Incident")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> Update([FromForm] UpdateIncidentRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }
            
            try
            {
                // The whole request object is passed to the logger as a structured property,
                // before and independent of the service outcome.
                _logger.LogInformation("Update incident called with request: {@Request}", request);
                var response = await _incidentService.UpdateAsync(request);
                _logger.LogInformation("Update incident completed. Success: {IsSuccess}", response.IsSuccess);
                return response.ToActionResult();
            }
            catch (Exception ex)
            {
                // Same logging and fixed 500 text as GetAllIncidentsByFilter.
                _logger.LogError(ex, "Exception in Update incident controller. Request: {@Request}, Message: {Message}, StackTrace: {StackTrace}", 
                    request, ex.Message, ex.StackTrace);
                return StatusCode(StatusCodes.Status500InternalServerError, ApiResponse.ResponseServerError("An internal error occurred while processing your request."));
            }
        }

        /// <summary>
        /// No controller-side checks; a route segment that is not a valid Guid fails binding and is
        /// answered with 400 by [ApiController].
        /// </summary>
        [HttpGet("get-incident-detail/{incidentId}")]
        [ProducesResponseType(typeof(ApiResponse<Application.Responses.ComplianceManagement.IncidentDetailResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> GetIncidentDetail([FromRoute] Guid incidentId)
        {
            var response = await _incidentService.GetIncidentDetailAsync(incidentId);
            return response.ToActionResult();
        }

        /// <summary>
        /// JSON body only. The reassignment rules live in the service; the controller only rejects
        /// a null request.
        /// </summary>
        [HttpPost("reassign-incident")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        [Consumes("application/json")]
        public async Task<IActionResult> ReassignIncident([FromBody] ReassignIncidentRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            var response = await _incidentService.ReassignIncidentAsync(request);
            return response.ToActionResult();
        }

        [HttpGet("{incidentId}/get-breach-assessment")]
        [ProducesResponseType(typeof(ApiResponse<Application.Responses.ComplianceManagement.BreachAssessmentResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> GetBreachAssessment([FromRoute] Guid incidentId)
        {
            var response = await _incidentService.GetBreachAssessmentAsync(incidentId);
            return response.ToActionResult();
        }

        /// <summary>
        /// Takes no body: the route id is the only input, and the service alone decides whether the
        /// incident may enter investigation.
        /// </summary>
        [HttpPost("{incidentId}/begin-investigation")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> BeginInvestigation([FromRoute] Guid incidentId)
        {
            var response = await _incidentService.BeginInvestigationAsync(incidentId);
            return response.ToActionResult();
        }

        /// <summary>
        /// The limit is 100 * 1024 * 1024 = 104,857,600 bytes for the whole request, form fields
        /// and any uploaded content together; larger requests are refused before the action runs.
        /// </summary>
        [HttpPost("{incidentId}/submit-breach-assessment")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        [Consumes("multipart/form-data")]
        [RequestSizeLimit(100 * 1024 * 1024)] // 100MB
        public async Task<IActionResult> SubmitBreachAssessment(
            [FromRoute] Guid incidentId,
            [FromForm] SubmitBreachAssessmentRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            // The route id overwrites any IncidentId sent in the form, so the URL alone decides
            // which incident is assessed.
            request.IncidentId = incidentId;

            // Parse Result enum
            if (Request.Form.ContainsKey("Result"))
            {
                // Case-insensitive, so a member name in any letter case sets Result; an unparsable
                // value leaves whatever form binding put there. Enum.TryParse also accepts plain
                // integer text, so "7" yields the numeric value 7 whether or not a member has that
                // value.
                if (Enum.TryParse<BreachAssessmentResultEnum>(Request.Form["Result"].ToString(), true, out var result))
                {
                    request.Result = result;
                }
            }

            // Parse IsInitialDetermination
            if (Request.Form.ContainsKey("IsInitialDetermination"))
            {
                // bool.TryParse accepts "true" or "false" in any case, ignoring surrounding
                // whitespace; inputs such as "1" or "on" fail and leave the bound value unchanged.
                if (bool.TryParse(Request.Form["IsInitialDetermination"].ToString(), out var isInitial))
                {
                    request.IsInitialDetermination = isInitial;
                }
            }

            // Parse Factor enums
            ParseFactorEnum("Factor1IncludesPHI", (v) => request.Factor1IncludesPHI = v);
            // Each call handles one key, and a key absent from the form keeps its bound value, so
            // a client may send any subset of the sixteen factor answers.
            ParseFactorEnum("Factor1IncludesSensitiveIdentifiers", (v) => request.Factor1IncludesSensitiveIdentifiers = v);
            ParseFactorEnum("Factor1PotentiallyInvolvesMoreThan500", (v) => request.Factor1PotentiallyInvolvesMoreThan500 = v);
            ParseFactorEnum("Factor1WasPHIUnreadableOrUnusable", (v) => request.Factor1WasPHIUnreadableOrUnusable = v);
            ParseFactorEnum("Factor2DisclosedToUnauthorizedPerson", (v) => request.Factor2DisclosedToUnauthorizedPerson = v);
            ParseFactorEnum("Factor2WasPHIAccessedByMaliciousActor", (v) => request.Factor2WasPHIAccessedByMaliciousActor = v);
            ParseFactorEnum("Factor2RecipientIdentityKnown", (v) => request.Factor2RecipientIdentityKnown = v);
            ParseFactorEnum("Factor2RecipientObligatedToProtectPHI", (v) => request.Factor2RecipientObligatedToProtectPHI = v);
            ParseFactorEnum("Factor3EvidencePHIAccessed", (v) => request.Factor3EvidencePHIAccessed = v);
            ParseFactorEnum("Factor3EvidencePHIWasViewedOrUnderstood", (v) => request.Factor3EvidencePHIWasViewedOrUnderstood = v);
            ParseFactorEnum("Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated", (v) => request.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated = v);
            ParseFactorEnum("Factor3EvidencePHIWasUsedInHarmfulManner", (v) => request.Factor3EvidencePHIWasUsedInHarmfulManner = v);
            ParseFactorEnum("Factor4WereSafeguardsInPlace", (v) => request.Factor4WereSafeguardsInPlace = v);
            ParseFactorEnum("Factor4WereMitigationStepsTakenPromptly", (v) => request.Factor4WereMitigationStepsTakenPromptly = v);
            ParseFactorEnum("Factor4RecipientAskedToDeleteOrDestroy", (v) => request.Factor4RecipientAskedToDeleteOrDestroy = v);
            ParseFactorEnum("Factor4RecipientConfirmedCompliance", (v) => request.Factor4RecipientConfirmedCompliance = v);

            // Parse DiscoveryDate
            if (Request.Form.ContainsKey("DiscoveryDate"))
            {
                // Trimmed before parsing. DateTime.TryParse reads the text with the server's
                // current culture, so an ambiguous string such as 03/04 can yield different days
                // on servers with different culture settings.
                var dateStr = Request.Form["DiscoveryDate"].ToString().Trim();
                if (DateTime.TryParse(dateStr, out var discoveryDate))
                {
                    request.DiscoveryDate = discoveryDate;
                }
            }

            // Parse BreachSizeClassification
            if (Request.Form.ContainsKey("BreachSizeClassification"))
            {
                // Same trimmed, case-insensitive parse as the factor answers; a failure keeps the
                // bound value.
                var breachSizeStr = Request.Form["BreachSizeClassification"].ToString().Trim();
                if (Enum.TryParse<BreachSizeClassificationEnum>(breachSizeStr, true, out var breachSizeClassification))
                {
                    request.BreachSizeClassification = breachSizeClassification;
                }
            }

            // The request now holds the form-bound data with the manually parsed values laid over
            // it.
            var response = await _incidentService.SubmitBreachAssessmentAsync(request);
            return response.ToActionResult();
        }

        /// <summary>
        /// JSON is the only accepted content type, but the body is an optional parameter, so a call
        /// without one still reaches the action with request set to null.
        /// </summary>
        [HttpPost("{incidentId}/compliance-review")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status403Forbidden)]
        [Produces("application/json")]
        [Consumes("application/json")]
        public async Task<IActionResult> ReviewIncidentByComplianceOfficer(
            [FromRoute] Guid incidentId,
            [FromBody] ReviewIncidentByComplianceOfficerRequest? request = null)
        {
            // If request body is not provided, create a new request with just the IncidentId
            if (request == null)
            {
                request = new ReviewIncidentByComplianceOfficerRequest
                {
                    IncidentId = incidentId
                };
            }
            else
            {
                // The route id wins over any IncidentId in the body, as in the other
                // incident-scoped actions.
                request.IncidentId = incidentId;
            }

            var response = await _incidentService.ReviewIncidentByComplianceOfficerAsync(request);
            return response.ToActionResult();
        }

        /// <summary>
        /// Parses only the size classification and discovery date; unlike SubmitBreachAssessment,
        /// neither value is trimmed before parsing.
        /// </summary>
        [HttpPost("{incidentId}/confirm-determination")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status403Forbidden)]
        [Produces("application/json")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> ConfirmDetermination(
            [FromRoute] Guid incidentId,
            [FromForm] ConfirmDeterminationRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            // The route id overwrites any IncidentId from the form.
            request.IncidentId = incidentId;

            // Parse BreachSizeClassification if provided
            if (Request.Form.ContainsKey("BreachSizeClassification"))
            {
                // Case-insensitive parse; integer text is also accepted by Enum.TryParse, and a
                // failure keeps the bound value.
                if (Enum.TryParse<BreachSizeClassificationEnum>(Request.Form["BreachSizeClassification"].ToString(), true, out var breachSizeClassification))
                {
                    request.BreachSizeClassification = breachSizeClassification;
                }
            }

            // Parse DiscoveryDate if provided
            if (Request.Form.ContainsKey("DiscoveryDate"))
            {
                // Read untrimmed and parsed with the current culture; an unparsable string leaves
                // DiscoveryDate as bound.
                var dateStr = Request.Form["DiscoveryDate"].ToString();
                if (DateTime.TryParse(dateStr, out var discoveryDate))
                {
                    request.DiscoveryDate = discoveryDate;
                }
            }

            var response = await _incidentService.ConfirmDeterminationAsync(request);
            return response.ToActionResult();
        }

        /// <summary>
        /// Parses the same fields as SubmitBreachAssessment (result, size classification, discovery
        /// date and all sixteen factors), but not IsInitialDetermination.
        /// </summary>
        [HttpPost("{incidentId}/revise-determination")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status403Forbidden)]
        [Produces("application/json")]
        [Consumes("multipart/form-data")]
        public async Task<IActionResult> ReviseDetermination(
            [FromRoute] Guid incidentId,
            [FromForm] ReviseDeterminationRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            // The route id overwrites any IncidentId from the form.
            request.IncidentId = incidentId;

            // Parse Result enum
            if (Request.Form.ContainsKey("Result"))
            {
                if (Enum.TryParse<BreachAssessmentResultEnum>(Request.Form["Result"].ToString(), true, out var result))
                {
                    request.Result = result;
                }
            }

            // Parse BreachSizeClassification
            if (Request.Form.ContainsKey("BreachSizeClassification"))
            {
                if (Enum.TryParse<BreachSizeClassificationEnum>(Request.Form["BreachSizeClassification"].ToString(), true, out var breachSizeClassification))
                {
                    request.BreachSizeClassification = breachSizeClassification;
                }
            }

            // Parse DiscoveryDate
            if (Request.Form.ContainsKey("DiscoveryDate"))
            {
                // First, untrimmed date parse; the trimmed pass further down runs on the same
                // field.
                var dateStr = Request.Form["DiscoveryDate"].ToString();
                if (DateTime.TryParse(dateStr, out var discoveryDate))
                {
                    request.DiscoveryDate = discoveryDate;
                }
            }

            // Parse Factor enums
            ParseFactorEnum("Factor1IncludesPHI", (v) => request.Factor1IncludesPHI = v);
            // Factor answers are parsed after the date and size blocks; the order has no effect
            // since each field is written independently.
            ParseFactorEnum("Factor1IncludesSensitiveIdentifiers", (v) => request.Factor1IncludesSensitiveIdentifiers = v);
            ParseFactorEnum("Factor1PotentiallyInvolvesMoreThan500", (v) => request.Factor1PotentiallyInvolvesMoreThan500 = v);
            ParseFactorEnum("Factor1WasPHIUnreadableOrUnusable", (v) => request.Factor1WasPHIUnreadableOrUnusable = v);
            ParseFactorEnum("Factor2DisclosedToUnauthorizedPerson", (v) => request.Factor2DisclosedToUnauthorizedPerson = v);
            ParseFactorEnum("Factor2WasPHIAccessedByMaliciousActor", (v) => request.Factor2WasPHIAccessedByMaliciousActor = v);
            ParseFactorEnum("Factor2RecipientIdentityKnown", (v) => request.Factor2RecipientIdentityKnown = v);
            ParseFactorEnum("Factor2RecipientObligatedToProtectPHI", (v) => request.Factor2RecipientObligatedToProtectPHI = v);
            ParseFactorEnum("Factor3EvidencePHIAccessed", (v) => request.Factor3EvidencePHIAccessed = v);
            ParseFactorEnum("Factor3EvidencePHIWasViewedOrUnderstood", (v) => request.Factor3EvidencePHIWasViewedOrUnderstood = v);
            ParseFactorEnum("Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated", (v) => request.Factor3EvidencePHIWasCopiedDownloadedOrExfiltrated = v);
            ParseFactorEnum("Factor3EvidencePHIWasUsedInHarmfulManner", (v) => request.Factor3EvidencePHIWasUsedInHarmfulManner = v);
            ParseFactorEnum("Factor4WereSafeguardsInPlace", (v) => request.Factor4WereSafeguardsInPlace = v);
            ParseFactorEnum("Factor4WereMitigationStepsTakenPromptly", (v) => request.Factor4WereMitigationStepsTakenPromptly = v);
            ParseFactorEnum("Factor4RecipientAskedToDeleteOrDestroy", (v) => request.Factor4RecipientAskedToDeleteOrDestroy = v);
            ParseFactorEnum("Factor4RecipientConfirmedCompliance", (v) => request.Factor4RecipientConfirmedCompliance = v);

            // Parse DiscoveryDate
            if (Request.Form.ContainsKey("DiscoveryDate"))
            {
                // Parses DiscoveryDate again from the trimmed text; whenever this succeeds it
                // assigns the value, replacing whatever the untrimmed pass above set.
                var dateStr = Request.Form["DiscoveryDate"].ToString().Trim();
                if (DateTime.TryParse(dateStr, out var discoveryDate))
                {
                    request.DiscoveryDate = discoveryDate;
                }
            }

            // Parse BreachSizeClassification
            if (Request.Form.ContainsKey("BreachSizeClassification"))
            {
                // Same second pass for BreachSizeClassification, on trimmed text, replacing the
                // earlier value whenever it parses.
                var breachSizeStr = Request.Form["BreachSizeClassification"].ToString().Trim();
                if (Enum.TryParse<BreachSizeClassificationEnum>(breachSizeStr, true, out var breachSizeClassification))
                {
                    request.BreachSizeClassification = breachSizeClassification;
                }
            }

            // Every parse above only assigns on success, so the service receives bound values for
            // any field that was absent or unparsable.
            var response = await _incidentService.ReviseDeterminationAsync(request);
            return response.ToActionResult();
        }

        /// <summary>
        /// The body is optional; without one, closureSummary is null and the service gets only the
        /// incident id.
        /// </summary>
        [HttpPost("{incidentId}/close")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [Produces("application/json")]
        [Consumes("application/json")]
        public async Task<IActionResult> CloseIncident(
            [FromRoute] Guid incidentId,
            [FromBody] CloseIncidentRequest? request = null)
        {
            var closureSummary = request?.ClosureSummary;
            var response = await _incidentService.CloseIncidentAsync(incidentId, closureSummary);
            return response.ToActionResult();
        }

        #region Breach Notification Templates

        /// <summary>
        /// customContent comes from the query string unchanged and is null when the parameter is
        /// absent.
        /// </summary>
        [HttpGet("{incidentId}/notification-templates/individual-notice")]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [Produces("text/html", "application/json")]
        public async Task<IActionResult> GenerateIndividualNoticeLetter(
            [FromRoute] Guid incidentId,
            [FromQuery] string? customContent = null)
        {
            var response = await _templateService.GenerateIndividualNoticeLetterAsync(incidentId, customContent);
            
            // On failure the result goes through the standard ApiResponse path and is returned as
            // JSON, not HTML.
            if (!response.IsSuccess)
            {
                return response.ToActionResult<string>();
            }

            // On success the string is written as-is with Content-Type text/html; a successful
            // result whose Value is null becomes an empty 200 response.
            return Content(response.Value ?? string.Empty, "text/html");
        }

        [HttpGet("{incidentId}/notification-templates/ocr-form")]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [Produces("text/html", "application/json")]
        public async Task<IActionResult> GenerateOcrNotificationForm([FromRoute] Guid incidentId)
        {
            var response = await _templateService.GenerateOcrNotificationFormAsync(incidentId);
            
            // Same split as the individual notice letter: JSON ApiResponse on failure, raw HTML on
            // success.
            if (!response.IsSuccess)
            {
                return response.ToActionResult<string>();
            }

            return Content(response.Value ?? string.Empty, "text/html");
        }

        [HttpGet("{incidentId}/notification-templates/media-notice")]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [Produces("text/html", "application/json")]
        public async Task<IActionResult> GenerateMediaNotice([FromRoute] Guid incidentId)
        {
            var response = await _templateService.GenerateMediaNoticeAsync(incidentId);
            
            // Same split as the individual notice letter: JSON ApiResponse on failure, raw HTML on
            // success.
            if (!response.IsSuccess)
            {
                return response.ToActionResult<string>();
            }

            return Content(response.Value ?? string.Empty, "text/html");
        }

        /// <summary>
        /// format defaults to "PDF" and reaches the service without interpretation here. The
        /// service returns the bytes, a file name and a content type; File uses them to set the
        /// response Content-Type and the download name.
        /// </summary>
        [HttpGet("{incidentId}/evidence-pack")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GenerateEvidencePack(
            [FromRoute] Guid incidentId,
            [FromQuery] string format = "PDF")
        {
            try
            {
                var (data, fileName, contentType) = await _incidentService.GenerateEvidencePackAsync(incidentId, format);
                return File(data, contentType, fileName);
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException becomes 404 with its message. Types derived from it,
                // such as ObjectDisposedException, are caught here too and also produce 404.
                return NotFound(ApiResponse.ResponseNotFound(ex.Message));
            }
            catch (Exception ex)
            {
                // Any other exception becomes 500 carrying the exception message in the body,
                // unlike the fixed text used by the filter and update actions.
                return StatusCode(StatusCodes.Status500InternalServerError, ApiResponse.ResponseServerError(ex.Message));
            }
        }

        #endregion

        /// <summary>
        /// Reads Request.Form directly, so it works only in actions whose request has a form
        /// content type; on other content types, reading Form throws InvalidOperationException.
        /// When the key is missing or the trimmed value does not parse, the setter is never called
        /// and the property keeps its bound value.
        /// </summary>
        private void ParseFactorEnum(string formKey, Action<FactorAnswerEnum> setter)
        {
            if (Request.Form.ContainsKey(formKey))
            {
                var value = Request.Form[formKey].ToString().Trim();
                // Case-insensitive, so a member name in any letter case matches, and the earlier
                // Trim means surrounding spaces do not stop a match. Integer text parses as well,
                // even for a value no member defines.
                if (Enum.TryParse<FactorAnswerEnum>(value, true, out var factorEnum))
                {
                    setter(factorEnum);
                }
            }
        }

        #region Audit Logs

        /// <summary>
        /// Read-only; the response is whatever list the service returns for the route id, with no
        /// controller-side checks.
        /// </summary>
        [HttpGet("{incidentId}/audit-logs")]
        [ProducesResponseType(typeof(ApiResponse<List<Application.Responses.ComplianceManagement.IncidentAuditLogResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [Produces("application/json")]
        public async Task<IActionResult> GetIncidentAuditLogs([FromRoute] Guid incidentId)
        {
            var response = await _incidentService.GetIncidentAuditLogsAsync(incidentId);
            return response.ToActionResult();
        }

        /// <summary>
        /// Same pattern as the audit logs: one service call for the route id, with no try/catch
        /// here despite the documented 500 response.
        /// </summary>
        [HttpGet("{incidentId}/history")]
        [ProducesResponseType(typeof(ApiResponse<Application.Responses.ComplianceManagement.IncidentHistoryResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        [Produces("application/json")]
        public async Task<IActionResult> GetIncidentHistory([FromRoute] Guid incidentId)
        {
            var response = await _incidentService.GetIncidentHistoryAsync(incidentId);
            return response.ToActionResult();
        }

        #endregion

        #region Breach Notifications

        [HttpGet("{incidentId}/breach-notifications")]
        [ProducesResponseType(typeof(ApiResponse<Application.Responses.ComplianceManagement.BreachNotificationsResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [Produces("application/json")]
        public async Task<IActionResult> GetBreachNotifications([FromRoute] Guid incidentId)
        {
            // Reads through the breach notification service rather than the incident service, for
            // the route incident id.
            var response = await _breachNotificationService.GetBreachNotificationsAsync(incidentId);
            return response.ToActionResult();
        }

        [HttpPut("{incidentId}/breach-notifications/{notificationId}")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [Produces("application/json")]
        [Consumes("application/json")]
        public async Task<IActionResult> UpdateBreachNotification(
            [FromRoute] Guid incidentId,
            [FromRoute] Guid notificationId,
            [FromBody] BreachNotificationSettingRequest request)
        {
            // Both route ids and the body go to the service unchanged; whether the notification
            // belongs to the incident is left to the service.
            var response = await _breachNotificationService.UpdateBreachNotificationAsync(incidentId, notificationId, request);
            return response.ToActionResult();
        }

        [HttpPost("{incidentId}/breach-notifications/{notificationId}/changestatus")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [Produces("application/json")]
        [Consumes("application/json")]
        public async Task<IActionResult> ChangeNotificationStatus(
            [FromRoute] Guid incidentId,
            [FromRoute] Guid notificationId,
            [FromBody] ChangeBreachNotificationStatusRequest request)
        {
            // Same pass-through as the update: the incident id, notification id and status request
            // go to the service, and its result is mapped with ToActionResult.
            var response = await _breachNotificationService.ChangeNotificationStatusAsync(incidentId, notificationId, request);
            return response.ToActionResult();
        }

        #endregion
    }
}
