/*
 * Links one team to one compliance remediation and keeps creation and update times; the
 * remediation is reached through the Remediation navigation, whose key is RemediationId rather
 * than one named after ComplianceRemediation.
 */
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class TeamRemediation:BaseEntity,IAuditableEntity
{
    //Foreign Keys
    public Guid TeamId { get; set; }
    //Navigation Properties
    public Team Team { get; set; }
    
    //Foreign Keys
    public Guid RemediationId { get; set; }
    //Navigation Properties
    public ComplianceRemediation Remediation { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
