/*
 * Exposes admin HTTP endpoints for reading and replacing the incident configuration under
 * api/admin/incidents/configuration. GET asks the service for the stored configuration and copies
 * its fields into a response object, passing a failed or empty result straight through. PUT
 * rejects a null body and runs the request's own async validation. It turns validation errors into
 * a 400 response grouped by property name, and only then hands the three editable settings to the
 * service. The injected service is the only state the two endpoints share.
 */
using elralin.Application.Requests.ComplianceManagement.Admin;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Application.Services;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace elralin.PublicApi.Controllers.AdminControllers.Compliance
{
    [ApiController]
    [ApiVersion("1.0")]
    [Authorize]
    [Route("api/admin/incidents")]
    public class IncidentConfigurationController : ControllerBase
    {
        private readonly IncidentConfigurationService _configurationService;

        public IncidentConfigurationController(IncidentConfigurationService configurationService)
        {
            _configurationService = configurationService;
        }

        // --- Get Configuration ---
        [HttpGet("configuration")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse<IncidentConfigurationResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetConfiguration()
        {
            var result = await _configurationService.GetConfigurationAsync();

            // A success whose value is null is also returned as-is, so the mapping below never
            // reads from a null configuration.
            if (!result.IsSuccess || result.Value is null)
                return result.ToActionResult();

            var c = result.Value;

            return Shared.Result.ApiResult.ResponseSuccess(new IncidentConfigurationResponse
            {
                Id = c.Id,
                OrganizationId = c.OrganizationId,
                UsersCanViewSubmittedIncidents = c.UsersCanViewSubmittedIncidents,
                RequiredFieldsJson = c.RequiredFieldsJson,
                RequireComplianceOfficerReview = c.RequireComplianceOfficerReview,
                CreatedAt = c.CreatedAt,
                UpdatedAt = c.UpdatedAt
            }).ToActionResult();
        }

        // --- Update Configuration ---
        [HttpPut("configuration")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
        public async Task<IActionResult> UpdateConfiguration(
            [FromBody] UpdateIncidentConfigurationRequest request)
        {
            if (request is null)
                return BadRequest(ApiResponse.ResponseBadRequest("Request cannot be null."));

            // IsValid and ValidationResult are only read after this awaited call has finished.
            await request.ValidateAsync();

            if (!request.IsValid)
            {
                // Messages are grouped by property in the order reported. For example, two errors
                // on RequiredFieldsJson and one on another property give two keys, the first
                // holding both messages.
                var errors = new Dictionary<string, List<string>>();
                foreach (var error in request.ValidationResult.Errors)
                {
                    if (!errors.TryGetValue(error.PropertyName, out var list))
                    {
                        list = new List<string>();
                        errors[error.PropertyName] = list;
                    }
                    list.Add(error.ErrorMessage);
                }

                return BadRequest(ApiResponse.ResponseBadRequest(errors));
            }

            // Only these three settings come from the client. Id, OrganizationId and the
            // timestamps are never taken from the request.
            var result = await _configurationService.UpdateConfigurationAsync(
                request.UsersCanViewSubmittedIncidents,
                request.RequiredFieldsJson,
                request.RequireComplianceOfficerReview);

            // The service outcome, success or failure, is converted directly into the HTTP
            // response without further mapping.
            return result.ToActionResult();
        }
    }
}
