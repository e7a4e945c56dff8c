
/*
 * Groups permissions under titled sections. Each PermissionResponse has an optional ItemPermission
 * for each action, a visibility list and optional nested sub-permissions, so the permissions form
 * a tree.
 */
namespace elralin.Application.Responses.AdminResponses;

public class PermissionViewResponse
{
    public string Title { get; set; } = null!;

    public bool IsOpen { get; set; }

    public ICollection<PermissionResponse> Permissions { get; set; } = null!;
}

public class PermissionResponse
{
    public string Title { get; set; } = null!;

    /// <summary>
    /// A null action slot means that action has no permission entry for this item.
    /// </summary>
    public ItemPermission? View { get; set; }

    public ItemPermission? Create { get; set; }

    public ItemPermission? Update { get; set; }

    public ItemPermission? Delete { get; set; }

    public ItemPermission? Download { get; set; }

    public ICollection<ItemPermission> Visibility { get; set; } = null!;

    public ICollection<PermissionResponse>? SubPermissions { get; set; }
}

public class ItemPermission
{
    public Guid Id { get; set; }

    public string Title { get; set; }

    public bool IsPermitted { get; set; }
}
