using elralin.Application.Interfaces.common;
using elralin.Application.Responses.AdminResponses;
using elralin.Shared.Abstractions;

namespace elralin.Application.Services.common;

/// <summary>
/// Picks one named permission out of a role's permission list; null when the organisation has no
/// permission of that name.
/// </summary>
public class GetPermissionService : IGetPermissionService, IAppService
{
    public ItemPermission GetPermission(List<PermissionDetailViewResponse> permissions, string name)
    {
        var permission = permissions.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

        return permission is null
            ? null!
            : new ItemPermission { Id = permission.Id, Title = permission.Name, IsPermitted = permission.IsPermitted };
    }

    public ItemPermission GetPermissionVisibility(List<PermissionDetailViewResponse> permissions, string name) =>
        GetPermission(permissions, name);
}
