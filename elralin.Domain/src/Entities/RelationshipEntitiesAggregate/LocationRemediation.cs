/*
 * Links one location to one compliance remediation and records creation and update times;
 * CreatedAt is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather than
 * null.
 */
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class LocationRemediation:BaseEntity,IAuditableEntity
{
    //Foreign Keys
    public Guid LocationId { get; set; }
    //Navigation Properties
    public Location Location { get; set; }
    
    //Foreign Keys
    public Guid RemediationId { get; set; }
    //Navigation Properties
    public ComplianceRemediation Remediation { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
