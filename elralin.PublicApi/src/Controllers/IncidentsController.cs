/*
 * Serves the incident-management API under api/Incidents for authenticated callers. It covers
 * listing, paging and reading incidents, reporting new ones, investigation notes and files, status
 * changes, breach assessments, notifications, compliance officers and a badge download. Most
 * actions are thin pass-throughs: they null-check the bound request, await one IIncidentService
 * method and convert the returned result with ToActionResult, so the behaviour lives in the
 * service. The create, update, filter and reassign methods are marked NonAction and are not
 * reachable as endpoints from this controller. The badge download is the exception: it checks the
 * session through the service, then reads a JPEG from disk itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.PublicApi.Controllers
{
    /// <summary>
    /// [Authorize] applies to every action here, so unauthenticated requests are turned away before
    /// any method runs, including the badge download, which also checks the session itself.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Authorize]
    [Route("api/[controller]")]
    public class IncidentsController : ControllerBase
    {
        /// <summary>
        /// Constructor-injected; each action awaits exactly one of its methods.
        /// </summary>
        private readonly IIncidentService _incidentService;

        public IncidentsController(IIncidentService incidentService)
        {
            _incidentService = incidentService;
        }

        /// <summary>
        /// ProducesResponseType entries only describe possible responses for API metadata such as
        /// generated docs; the actual status is whatever ToActionResult derives from the service
        /// result.
        /// </summary>
        [HttpGet("get-all-incidents")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResult<ICollection<IncidentResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResult<ICollection<IncidentResponse>>), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResult<ICollection<IncidentResponse>>), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetAll()
        {
            var result = await _incidentService.GetAllAsync();
            return result.ToActionResult();
        }

        /// <summary>
        /// The id is taken from the query string because the route has no placeholder; a value that
        /// does not parse as a Guid is rejected with 400 by [ApiController] model-state validation.
        /// </summary>
        [HttpGet("get-incident-by-id")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<IncidentResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse<IncidentResponse>), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse<IncidentResponse>), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetById(Guid id)
        {
            var result = await _incidentService.GetByIdAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// [NonAction] keeps MVC from registering this method, so the HTTP attributes above it have
        /// no effect; GetAllIncidents takes the same query-bound request type through the paged
        /// route.
        /// </summary>
        [HttpGet("get-incidents-by-filter")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<List<IncidentResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse<List<IncidentResponse>>), StatusCodes.Status500InternalServerError)]
        // Same route as in AdminControllers/Compliance/IncidentsController, which serves it.
        [NonAction]
        public async Task<IActionResult> GetAllIncidentsByFilter([FromQuery] GetAllIncidentsRequest request)
        {
            var result = await _incidentService.GetAllIncidentsByFilter(request);
            return result.ToActionResult();
        }


        /// <summary>
        /// Bound from form fields (multipart or url-encoded), not JSON; as a NonAction it is not an
        /// endpoint, and its routing and metadata attributes are inert.
        /// </summary>
        [HttpPost("create-Incident")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        // Same route as in AdminControllers/Compliance/IncidentsController, which serves it.
        [NonAction]
        public async Task<IActionResult> Create([FromForm] CreateIncidentRequest request)
        {
            // If binding produced no request object, this guard returns 400 with an ApiResponse
            // body and the service is never called.
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            var result = await _incidentService.CreateAsync(request);
            return result.ToActionResult();
        }

        [HttpPut("update-incident")]
        // Same route as in AdminControllers/Compliance/IncidentsController, which serves it.
        [NonAction]
        public async Task<IActionResult> Update([FromForm] UpdateIncidentRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            var result = await _incidentService.UpdateAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Unlike the form-bound actions, the officer request comes from a JSON body; with no
        /// Produces attribute, the response format follows normal content negotiation.
        /// </summary>
        [HttpPost("add-compliance-officer")]
        public async Task<IActionResult> AddComplianceOfficer([FromBody] CreateComplianceOfficerRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            var result = await _incidentService.AddComplianceOfficer(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// The id is read from the query string, as in delete-incident?id=..., not from the route
        /// or the body.
        /// </summary>
        [HttpDelete("delete-incident")]
        public async Task<IActionResult> Delete(Guid id)
        {
            var result = await _incidentService.DeleteAsync(id);
            return result.ToActionResult();
        }

        /// <summary>
        /// Returns a fixed badge image as a download to any caller whose session the service
        /// confirms; unlike the other actions, failures here return plain-text bodies, not
        /// ApiResponse objects.
        /// </summary>
        [HttpGet("download-compliance-badge")]
        public async Task<IActionResult> DownloadComplianceBadgeAsync()
        {
            try
            {
                if (_incidentService == null)
                {
                    return StatusCode(500, "Service is not available.");
                }

                // The session check runs before any disk access, so a null result or IsSuccess
                // false returns 401 without touching the file system.
                var isAuthenticatedResult = await _incidentService.IsAuthenticatedUser();

                if (isAuthenticatedResult == null || !isAuthenticatedResult.IsSuccess)
                {
                    return Unauthorized("No active user session found. Please log in to continue.");
                }

                // The path is resolved against the process working directory, so the file is found
                // only when the app runs from the folder that contains wwwroot.
                string basePath = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "ComplianceBadge");
                string filePath = Path.Combine(basePath, "badgOfCompliance.jpg");

                // A missing file returns 404 here instead of letting ReadAllBytes throw into the
                // catch block and turn into a 500.
                if (string.IsNullOrWhiteSpace(filePath) || !System.IO.File.Exists(filePath))
                {
                    return NotFound("Compliance badge file not found.");
                }

                string contentType = "image/jpeg";
                // The whole image is loaded into memory before sending, and a zero-length file is
                // treated below as a server error.
                var fileBytes = System.IO.File.ReadAllBytes(filePath);
                string fileName = "badgOfCompliance.jpg";

                if (fileBytes == null || fileBytes.Length == 0)
                {
                    return StatusCode(500, "File is empty or could not be read.");
                }

                // File with a download name sends the bytes as image/jpeg with a
                // Content-Disposition attachment header naming badgOfCompliance.jpg.
                return File(fileBytes, contentType, fileName);
            }
            catch (Exception)
            {
                // Any exception, from the service call or from file I/O, becomes a generic 500
                // text, so no exception details reach the client.
                return StatusCode(500, "An error occurred while processing the file download.");
            }
        }

        /// <summary>
        /// Bound from query-string values into GetAllIncidentsRequest; this is the reachable route
        /// for that request type, since the filter variant is a NonAction.
        /// </summary>
        [HttpGet("get-all-incidents-paged")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetAllIncidents([FromQuery] GetAllIncidentsRequest request)
        {
            var result = await _incidentService.GetAllIncidentsAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// [Consumes] limits this route to multipart/form-data, so a request of another content
        /// type gets 415 Unsupported Media Type before binding; the 201 in the metadata is
        /// documentation only, and the real code comes from ToActionResult.
        /// </summary>
        [HttpPost("report-incident")]
        [Consumes("multipart/form-data")]   
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> ReportIncident([FromForm] ReportIncidentRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            var result = await _incidentService.ReportIncidentAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// incidentId comes from the query string; the detail, investigation and breach-assessment
        /// reads all take it the same way and differ only in the service method they call.
        /// </summary>
        [HttpGet("get-incident-detail")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<IncidentDetailResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetIncidentDetail(Guid incidentId)
        {
            var result = await _incidentService.GetIncidentDetailAsync(incidentId);
            return result.ToActionResult();
        }

        [HttpGet("get-investigation")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<InvestigationResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetInvestigation(Guid incidentId)
        {
            var result = await _incidentService.GetInvestigationAsync(incidentId);
            return result.ToActionResult();
        }

        /// <summary>
        /// [Consumes] makes this route accept only application/json, and the note is bound from
        /// that body.
        /// </summary>
        [HttpPost("add-investigation-note")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> AddInvestigationNote([FromBody] AddInvestigationNoteRequest request)
        {
            {
                if (request == null)
                {
                    return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
                }

                var result = await _incidentService.AddInvestigationNoteAsync(request);
                return result.ToActionResult();
            }
        }

        [HttpPost("reassign-incident")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        // Same route as in AdminControllers/Compliance/IncidentsController, which serves it.
        [NonAction]
        public async Task<IActionResult> ReassignIncident([FromBody] ReassignIncidentRequest request)
        {
            {
                if (request == null)
                {
                    return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
                }

                var result = await _incidentService.ReassignIncidentAsync(request);
                return result.ToActionResult();
            }
        }

        /// <summary>
        /// Form fields and uploaded files bind together from a multipart request; only a null
        /// request is rejected here, so an empty file set still reaches the service.
        /// </summary>
        [HttpPost("upload-investigation-files")]
        [Consumes("multipart/form-data")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> UploadInvestigationFiles([FromForm] UploadInvestigationFilesRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            var result = await _incidentService.UploadInvestigationFilesAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// PUT with a JSON body; the controller passes the requested status to the service without
        /// checking it.
        /// </summary>
        [HttpPut("update-incident-status")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> UpdateIncidentStatus([FromBody] UpdateIncidentStatusRequest request)
        {
            if (request == null)
            {
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));
            }

            var result = await _incidentService.UpdateIncidentStatusAsync(request);
            return result.ToActionResult();
        }

        [HttpGet("get-breach-assessment")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<BreachAssessmentResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetBreachAssessment(Guid incidentId)
        {
            var result = await _incidentService.GetBreachAssessmentAsync(incidentId);
            return result.ToActionResult();
        }

        /// <summary>
        /// Takes no input, so the returned list depends only on the service.
        /// </summary>
        [HttpGet("get-incident-notifications")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<List<IncidentNotificationResponse>>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetIncidentNotifications()
        {
            var result = await _incidentService.GetIncidentNotificationsAsync();
            return result.ToActionResult();
        }

        [HttpGet("get-compliance-officers")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<ComplianceOfficersListResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetComplianceOfficers()
        {
            var result = await _incidentService.GetComplianceOfficersAsync();
            return result.ToActionResult();
        }
    }
}
