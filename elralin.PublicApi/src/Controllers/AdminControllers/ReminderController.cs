using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.ReminderRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Enums.Training;

namespace elralin.PublicApi.Controllers.AdminControllers;

/// <summary>
/// [controller] resolves to "Reminder", so these routes sit under api/reminder. Every action
/// requires an authenticated caller.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Authorize]
public class ReminderController : ControllerBase
{
    private readonly IAdminReminderService _reminderService;

    public ReminderController(IAdminReminderService reminderService)
    {
        _reminderService = reminderService;
    }

    /// <summary>
    /// Updates a reminder setting
    /// </summary>
    /// <remarks>Updates an existing reminder setting for the organization</remarks>
    /// <param name="request">The reminder update request.</param>
    /// <returns>The result of the update.</returns>
    [HttpPost("update-reminder")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> UpdateReminder([FromBody] UpdateReminderRequest request)
    {
        // The update is a POST, not a PUT. The body is validated by [ApiController] and rejected
        // with 400 before the service sees an invalid model.
        var result = await _reminderService.UpdateReminderSettingAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// Fetches reminder settings by type and entity ID
    /// </summary>
    /// <remarks>Retrieves existing reminder settings</remarks>
    /// <param name="reminderType">The type of reminder.</param>
    /// <param name="entityId">The entity ID (ChecklistId, TaskId, etc.).</param>
    [HttpGet("reminder-settings/{reminderType}/{entityId}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<ViewReminderResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetReminderSettings(
        ReminderTypeEnum reminderType,
        Guid entityId)
    {
        // Neither route segment is constrained, so a reminderType or entityId that fails binding
        // gives a 400 from [ApiController] rather than a 404.
        var response = await _reminderService.FetchReminderSettingsAsync(reminderType, entityId);
        return response.ToActionResult();
    }
}
