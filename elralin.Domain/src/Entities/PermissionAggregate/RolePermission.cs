using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.PermissionAggregate;

/// <summary>
/// Link row granting a permission to a role.
/// </summary>
public class RolePermission : BaseEntity, IAggregateRoot
{
    //Foreign Keys
    public Guid RoleId { get; set; }
    //Navigation Properties
    public Role Role { get; set; }

    //Foreign Keys
    public Guid PermissionId { get; set; }
    //Navigation Properties
    public Permission Permission { get; set; }
}
