/*
 * Links one location to one assessment through two non-nullable Guid keys and matching
 * navigations, with no audit timestamps of its own.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class LocationAssessment:BaseEntity
{
    //Foreign Keys
    public Guid LocationId { get; set; }
    //Navigation Properties
    public Location Location { get; set; }
    
    //Foreign Keys
    public Guid AssessmentId { get; set; }
    //Navigation Properties
    public Assessment Assessment { get; set; }
}
