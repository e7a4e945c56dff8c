/*
 * Serves role-permission reads and updates over HTTP, choosing between a user-side and an
 * admin-side permission service. Reads split on the PermissionType query value: User goes to the
 * user service and every other value goes to the admin service. Updates always go to the admin
 * service. ToActionResult turns each service result into the HTTP response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.AdminInterfaces;
using elralin.Application.Requests.AdminRequests.PermissionRequests;
using elralin.Application.Responses.AdminResponses;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;
using elralin.Shared.Enums;

namespace elralin.PublicApi.Controllers.AdminControllers.RoleAndPermissions;

[Route("api/[controller]")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class PermissionsController : ControllerBase
{
    private readonly IAdminPermissionService _adminService;
    private readonly IUserPermissionService _userService;

    public PermissionsController(
        IAdminPermissionService adminService,
        IUserPermissionService userService)
    {
        _adminService = adminService;
        _userService = userService;
    }

    /// <summary>
    /// Retrieves a list of permission for a specific role by its unique identifier.
    /// </summary>
    [HttpGet("{roleId}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PermissionViewResponse>), 200)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("people.role-and-permissions.view")]
    public async Task<IActionResult> GetByRoleId(Guid roleId, PermissionType type)
    {
        // Only PermissionType.User reaches the user service. Any other value falls through to the
        // admin service, including the enum's default value, which binding supplies when the query
        // string omits type. roleId has no route constraint, so a non-GUID segment fails binding
        // and [ApiController] answers 400 before this method runs.
        if (type == PermissionType.User)
        {
            var resultUser = await _userService.GetPermissionsByRoleIdAsync(roleId, type);
            return resultUser.ToActionResult();
        }

        var resultAdmin = await _adminService.GetPermissionsByRoleIdAsync(roleId, type);
        return resultAdmin.ToActionResult();
    }

    /// <summary>
    /// Updates the permissions assigned to a role.
    /// </summary>
    [HttpPut]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), 200)]
    [ProducesResponseType(typeof(ApiResponse), 400)]
    [ProducesResponseType(typeof(ApiResponse), 404)]
    [ProducesResponseType(typeof(ApiResponse), 500)]
    [HasPermission("people.role-and-permissions.update")]
    public async Task<IActionResult> UpdatePermissions([FromBody] UpdatePermissionsRequest request)
    {
        // There is no type split here: every update request goes to the admin service, whatever
        // role it targets.
        var result = await _adminService.UpdatePermissionsAsync(request);
        return result.ToActionResult();
    }
}
