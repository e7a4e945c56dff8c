using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.PermissionAggregate;

public class Role : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Name { get; set; }

    /// <summary>
    /// InActive is 0, so a role starts inactive unless set.
    /// </summary>
    public RoleStatusEnum RoleStatus { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// The owning parent account. The seeded compliance officer roles are created without one.
    /// </summary>
    public Guid? UserId { get; set; }

    public ICollection<RolePermission> RolePermissions { get; set; } = new List<RolePermission>();
    public ICollection<UserRole> UserRoles { get; set; } = new List<UserRole>();
}
