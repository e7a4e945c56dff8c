/*
 * Declares two synchronous lookups that take a permission list and a name and return an
 * ItemPermission, one for the permission itself and one for its visibility.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Responses.AdminResponses;

namespace elralin.Application.Interfaces.common;

public interface IGetPermissionService : IAppService
{
    public ItemPermission GetPermission(List<PermissionDetailViewResponse> permissions, string name);
    public ItemPermission GetPermissionVisibility(List<PermissionDetailViewResponse> permissions, string name);

}
