using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.PermissionAggregate;

/// <summary>
/// A named permission (for example "admin-dashboard.view"). Rows are kept per parent account.
/// </summary>
public class Permission : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Name { get; set; }

    /// <summary>
    /// Display order, taken from AdminPermissionNames / UserPermissionNames.
    /// </summary>
    public int Index { get; set; }
    public PermissionType Type { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    //Foreign Keys
    public Guid UserId { get; set; }

    public ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
}
