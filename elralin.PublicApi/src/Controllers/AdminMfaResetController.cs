/*
 * Exposes two MFA reset operations on a user picked by a GUID in the route. Each one passes its
 * input straight to IMfaResetService and turns the service's result into an HTTP response through
 * ToActionResult. The class-level [Authorize] means every action needs an authenticated caller.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.Mfa;
using elralin.Shared.Enums;
using static elralin.PublicApi.Extensions.ResultExtensions;

namespace elralin.PublicApi.Controllers;

/// <summary>
/// Admin MFA reset endpoints.
/// </summary>
[ApiController]
[Route("api/admin/mfa-reset")]
[Authorize]
public class AdminMfaResetController : ControllerBase
{
    private readonly IMfaResetService _service;

    public AdminMfaResetController(IMfaResetService service) => _service = service;

    /// <summary>
    /// Generates a reset passkey for the target user's MFA reset.
    /// </summary>
    [HttpPost("users/{targetUserId:guid}/passkey")]
    public async Task<IActionResult> GeneratePasskeyAsync(Guid targetUserId, [FromBody] AdminGenerateMfaResetPasskeyRequest request)
    {
        var result = await _service.GenerateResetPasskeyAsync(targetUserId, request);
        return result.ToActionResult();
    }

    /// <summary>
    /// The guid route constraint stops non-GUID ids from matching this route, so those requests
    /// never reach the service.
    /// </summary>
    [HttpGet("users/{targetUserId:guid}/history")]
    public async Task<IActionResult> GetHistoryAsync(Guid targetUserId)
    {
        var result = await _service.GetResetHistoryAsync(targetUserId);
        return result.ToActionResult();
    }
}
