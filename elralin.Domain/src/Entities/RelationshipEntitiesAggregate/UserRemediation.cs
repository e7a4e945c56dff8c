/*
 * Links one user to one compliance remediation with creation and update times; unlike the location
 * and department links, it ties the remediation to an individual user.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class UserRemediation:BaseEntity,IAuditableEntity
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
    
    //Foreign Keys
    public Guid RemediationId { get; set; }
    //Navigation Properties
    public ComplianceRemediation Remediation { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
