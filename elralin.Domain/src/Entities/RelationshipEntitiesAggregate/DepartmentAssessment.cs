/*
 * Links one department to one assessment; both keys are non-nullable Guids, so every row names
 * exactly one department and one assessment.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.OrganizationAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class DepartmentAssessment:BaseEntity
{
    //Foreign Keys
    public Guid DepartmentId { get; set; }
    //Navigation Properties
    public Department Department { get; set; }
    
    //Foreign Keys
    public Guid AssessmentId { get; set; }
    //Navigation Properties
    public Assessment Assessment { get; set; }
}
