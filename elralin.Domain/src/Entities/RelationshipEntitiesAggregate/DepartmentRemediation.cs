/*
 * Links one department to one compliance remediation, with creation and update times; CreatedAt
 * holds DateTime.MinValue until set, while UpdatedAt stays null. The navigation is named
 * Remediation, matching the RemediationId key.
 */
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class DepartmentRemediation:BaseEntity,IAuditableEntity
{
    //Foreign Keys
    public Guid DepartmentId { get; set; }
    //Navigation Properties
    public Department Department { get; set; }
    
    //Foreign Keys
    public Guid RemediationId { get; set; }
    //Navigation Properties
    public ComplianceRemediation Remediation { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
