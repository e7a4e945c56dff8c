/*
 * Places one user at one location through two non-nullable Guid keys and their navigations, with
 * no audit timestamps.
 */
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.UserAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class UserLocation:BaseEntity
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
    
    //Foreign Keys
    public Guid LocationId { get; set; }
    //Navigation Properties
    public Location Location { get; set; }
}
