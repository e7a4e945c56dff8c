using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.OrganizationChartRequests;
using elralin.Application.Responses.OrganizationChartResponses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;

namespace elralin.PublicApi.Controllers.AdminControllers;

/// <summary>
/// Manages organization chart hierarchy and structure
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("api/organization-chart")]
[Authorize]
public class OrganizationChartController : ControllerBase
{
    /// <summary>
    /// Every action forwards to this service and maps its result. No rule or check is applied in
    /// this controller itself, so behaviour changes belong in the service.
    /// </summary>
    private readonly IOrganizationChartService _organizationChartService;

    /// <summary>
    /// The service is supplied by dependency injection, one instance per controller instance.
    /// </summary>
    public OrganizationChartController(IOrganizationChartService organizationChartService)
    {
        _organizationChartService = organizationChartService;
    }

    /// <summary>
    /// Gets the complete organization chart with all hierarchy relationships
    /// </summary>
    /// <remarks>
    /// **Response Structure:**
    /// - `users`: **List of ALL users** with their complete reporting hierarchy (user-to-user relationships)
    ///   - Returns every user regardless of hierarchy depth
    ///   - Each user includes: name, designation, organizational hierarchy data (department, division, group, role, subRole), reporting relationships
    /// - `hierarchy`: **Hierarchical tree structure** of organizational entities starting from CEO
    ///   - Automatically includes CEO at the top level
    ///   - Cascades down: Department → Division → Unit → Group → Role → SubRole → Category → SubCategory → Topic → Module → Section
    ///   - All levels are optional - can have partial hierarchy
    /// 
    /// **Example:**
    /// Returns all users with their reporting line + complete organizational structure from CEO to Section level
    /// </remarks>
    /// <returns>Organization chart with users and entity hierarchy</returns>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(elralin.Shared.Result.ApiResult<OrganizationChartResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetOrganizationChart()
    {
        // Takes no input, so the caller cannot narrow or scope the chart. Whatever the service
        // resolves is returned in full.
        var result = await _organizationChartService.GetOrganizationChartAsync();

        // Success and failure both go through this one mapping, so the status codes listed above
        // depend on what the service result carries.
        return result.ToActionResult();
    }

    /// <summary>
    /// Sets a user as the CEO of the organization
    /// </summary>
    /// <remarks>
    /// **Process:**
    /// 1. Validates that the user exists in the system
    /// 2. Deletes any existing hierarchy where the new CEO is in ReportingUserId column
    ///    - This removes their "reports to" relationship as they become the top
    /// 3. Creates CEO record with ReportingUserId as null
    /// 4. Returns the organization chart with users array and CEO in hierarchy
    /// 
    /// **Note:** This operation does NOT remove hierarchies where the user is just a ReportingUser (Manager).
    /// Those relationships are preserved as the hierarchy structure can continue below the CEO.
    /// Multiple CEOs are allowed in the system.
    /// </remarks>
    /// <param name="request">CEO user selection with EffectiveDate</param>
    /// <returns>Organization chart with users array and CEO hierarchy</returns>
    [HttpPost("ceo")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(elralin.Shared.Result.ApiResult<OrganizationChartResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> SetCeo([FromBody] SetCeoRequest request)
    {
        // The body is passed on unchanged. With [ApiController], a body that fails binding or
        // model validation gets a 400 before this line runs.
        var result = await _organizationChartService.SetCeoAsync(request);

        return result.ToActionResult();
    }

    /// <summary>
    /// Adds hierarchy for a user - defines who reports to this user and above whom this user is positioned
    /// </summary>
    /// <remarks>
    /// **Process:**
    /// 1. Validates that the target user exists
    /// 2. Validates all reporting users exist
    /// 3. Validates all above users exist (if provided)
    /// 4. Checks for existing hierarchy with same user, reporting user, and effective date
    /// 5. Creates separate hierarchy records for each combination of ReportingUserId and AboveUserId
    /// 
    /// **Example 1:**
    /// ```json
    /// {
    ///   "userId": "user-123",
    ///   "reportingUserIds": ["user-456"],
    ///   "aboveUserIds": ["user-789"],
    ///   "effectiveDate": "2025-01-15T00:00:00Z"
    /// }
    /// ```
    /// **Result:** Creates 1 hierarchy record (user-123 → user-456 → user-789)
    /// 
    /// **Example 2:**
    /// ```json
    /// {
    ///   "userId": "user-abc",
    ///   "reportingUserIds": ["user-def"],
    ///   "aboveUserIds": ["user-123", "user-456", "user-789"],
    ///   "effectiveDate": "2025-01-15T00:00:00Z"
    /// }
    /// ```
    /// **Result:** Creates 3 hierarchy records:
    /// - user-abc reports to user-def, positioned above user-123
    /// - user-abc reports to user-def, positioned above user-456
    /// - user-abc reports to user-def, positioned above user-789
    /// 
    /// **Note:** ReportingUserIds is List and AboveUserIds is optional - can be empty or contain multiple IDs
    /// </remarks>
    /// <param name="request">Hierarchy definition with user, reporting user, above user, and effective date</param>
    /// <returns>Organization chart with users array and entity hierarchy including the new hierarchy</returns>
    [HttpPost("hierarchy")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(elralin.Shared.Result.ApiResult<OrganizationChartResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> AddHierarchy([FromBody] AddHierarchyRequest request)
    {
        // One request can produce several hierarchy records. A failure partway through is whatever
        // the service reports, since nothing here wraps the call.
        var result = await _organizationChartService.AddHierarchyAsync(request);

        return result.ToActionResult();
    }

    /// <summary>
    /// Remove organizational hierarchy
    /// </summary>
    /// <remarks>
    /// **DELETE RECORD:**
    /// Permanently removes hierarchy records. Use this for incorrect/test data.
    /// INCLUDES VALIDATION: Cannot delete if user is CEO or has dependent subordinates
    /// 
    /// **All hierarchy where user is a reporting user:**
    /// `DELETE /api/organization-chart/hierarchy/550e8400-e29b-41d4-a716-446655440002`
    /// 
    /// **Business Rules:**
    /// - Cannot delete hierarchy if the user is the CEO
    /// - Cannot delete hierarchy if the user has dependent subordinates
    /// 
    /// ---
    /// 
    /// **Parameter:**
    /// - `reportingUserId` (required, route) - Person who should stop reporting
    /// 
    /// **Notes:**
    /// - Ensures SubCategory(s), SubRole(s), SubDepartment(s), or SubUnit(s) are not associated with deleted record
    /// </remarks>
    [HttpDelete("hierarchy/{reportingUserId:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> RemoveHierarchy(
        Guid reportingUserId)
    {
        // The :guid route constraint means a segment that is not a GUID never matches this action
        // and gets a 404. The id reaching the service is therefore always a parsed Guid.
        var result = await _organizationChartService.RemoveHierarchyAsync(reportingUserId);

        return result.ToActionResult();
    }

    /// <summary>
    /// Gets all users available for CEO selection
    /// </summary>
    /// <remarks>
    /// Returns all users in the organization's subscription category.
    /// All authenticated users can query this endpoint regardless of their own role.
    /// All users in the subscription category can be set as CEO.
    /// </remarks>
    /// <returns>List of all users in the subscription category</returns>
    [HttpGet("users/for-ceo")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(elralin.Shared.Result.ApiResult<AvailableUsersResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetUsersForCeo()
    {
        // [Authorize] on the class is the only gate here, so any authenticated caller reaches this
        // list regardless of role.
        var result = await _organizationChartService.GetUsersForCeoAsync();

        return result.ToActionResult();
    }

    /// <summary>
    /// Gets all users available for reporting selection
    /// </summary>
    /// <remarks>
    /// Returns all users who are not already in the organization hierarchy (not in UserHierarchy and not in CEOs table).
    /// Users who are already CEOs or have hierarchy relationships are excluded from the list.
    /// </remarks>
    /// <returns>List of users available to be assigned as Reporting Users</returns>
    [HttpGet("users/reporting")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(elralin.Shared.Result.ApiResult<AvailableUsersResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetReportingUsers()
    {
        // Same as the CEO list, this takes no input. Which users count as already placed in the
        // hierarchy is decided entirely by the service.
        var result = await _organizationChartService.GetReportingUsersAsync();

        return result.ToActionResult();
    }
}
