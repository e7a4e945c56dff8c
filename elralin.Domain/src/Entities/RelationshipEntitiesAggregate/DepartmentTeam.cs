/*
 * Places one team under one department by pairing DepartmentId and TeamId with their navigation
 * properties; it carries no audit timestamps.
 */
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.OrganizationAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class DepartmentTeam:BaseEntity
{
    //Foreign Keys
    public Guid DepartmentId { get; set; }
    //Navigation Properties
    public Department Department { get; set; }
    
    //Foreign Keys
    public Guid TeamId { get; set; }
    //Navigation Properties
    public Team Team { get; set; }
}
