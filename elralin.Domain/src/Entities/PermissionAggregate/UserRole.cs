using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.PermissionAggregate;

/// <summary>
/// Link row assigning a role to a user.
/// </summary>
public class UserRole : BaseEntity, IAggregateRoot
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }

    //Foreign Keys
    public Guid RoleId { get; set; }
    //Navigation Properties
    public Role Role { get; set; }
}
