/*
 * Links one user to one assessment through UserId and AssessmentId with their navigations; unlike
 * AssignedAssessment it carries no timing, score or status.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.UserAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class UserAssessment:BaseEntity
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
    
    //Foreign Keys
    public Guid AssessmentId { get; set; }
    //Navigation Properties
    public Assessment Assessment { get; set; }
}
