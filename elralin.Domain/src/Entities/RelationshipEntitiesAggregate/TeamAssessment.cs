/*
 * Links one team to one assessment by pairing TeamId and AssessmentId with their navigation
 * properties, without audit timestamps.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.TeamAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class TeamAssessment:BaseEntity
{
    //Foreign Keys
    public Guid TeamId { get; set; }
    //Navigation Properties
    public Team Team { get; set; }
    
    //Foreign Keys
    public Guid AssessmentId { get; set; }
    //Navigation Properties
    public Assessment Assessment { get; set; }
}
