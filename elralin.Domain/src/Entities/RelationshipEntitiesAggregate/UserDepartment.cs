/*
 * Places one user in one department; membership in several departments takes one row per
 * department, and the link holds no timestamps.
 */
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.UserAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class UserDepartment:BaseEntity
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
    
    //Foreign Keys
    public Guid DepartmentId { get; set; }
    //Navigation Properties
    public Department Department { get; set; }
}
