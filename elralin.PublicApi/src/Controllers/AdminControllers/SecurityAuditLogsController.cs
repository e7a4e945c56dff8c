using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Responses;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Abstractions;

namespace elralin.PublicApi.Controllers.AdminControllers;

/// <summary>
/// [controller] resolves to "SecurityAuditLogs", so the base route is api/SecurityAuditLogs.
/// Matching is case-insensitive.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("api/[controller]")]
[Authorize]
public class SecurityAuditLogsController : ControllerBase
{
    private readonly ISecurityAuditLogService _service;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IExtractParentService _extractParent;

    public SecurityAuditLogsController(
        ISecurityAuditLogService service,
        ICurrentUserProvider currentUserProvider,
        IExtractParentService extractParent)
    {
        _service = service;
        _currentUserProvider = currentUserProvider;
        _extractParent = extractParent;
    }

    /// <summary>
    /// Get security & audit logs for organization - grouped by date (newest first)
    /// </summary>
    /// <remarks>Retrieves security and audit logs grouped by date for the admin's organization</remarks>
    /// <param name="from">Start date filter (optional)</param>
    /// <param name="to">End date filter (optional)</param>
    /// <param name="limit">Number of logs to return (optional)</param>
    /// <returns>List of logs grouped by date (reverse chronological)</returns>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<List<SecurityAuditLogGroupedResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetSecurityAuditLogs(
        [FromQuery] DateTime? from,
        [FromQuery] DateTime? to,
        [FromQuery] int? limit)
    {
        // Get admin's organization ID
        var currentUser = _currentUserProvider.GetCurrentUser();
        // The organization is never taken from the request. It is always resolved from the
        // signed-in user, so query values can narrow the results but not choose another
        // organization.
        var organizationId = await _extractParent.GetParentIdAsync(currentUser.Id);

        // from, to and limit go to the service unchecked. Nulls, a negative limit, or from later
        // than to are left for the service to handle.
        var result = await _service.GetSecurityAuditLogsAsync(organizationId, from, to, limit);
        return result.ToActionResult();
    }

    /// <summary>
    /// Export security & audit logs to Excel
    /// </summary>
    /// <remarks>Exports security audit logs within a date range to an Excel file</remarks>
    /// <param name="from">Start date filter (optional)</param>
    /// <param name="to">End date filter (optional)</param>
    /// <returns>Excel file download</returns>
    [HttpGet("export")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Export(
        [FromQuery] DateTime? from,
        [FromQuery] DateTime? to)
    {
        // Same scoping as the listing: the export covers only the caller's resolved organization.
        var currentUser = _currentUserProvider.GetCurrentUser();
        var organizationId = await _extractParent.GetParentIdAsync(currentUser.Id);

        var result = await _service.ExportSecurityAuditLogsExcelAsync(organizationId, from, to);
        // Value is read only after success. On failure the normal result mapping is returned
        // instead of a file.
        if (!result.IsSuccess)
        {
            return result.ToActionResult();
        }

        var (excelBytes, fileName, contentType) = result.Value;
        // The argument order of File is bytes, content type, then file name. Passing a file name
        // makes the response a download with that name.
        return File(excelBytes, contentType, fileName);
    }
}
