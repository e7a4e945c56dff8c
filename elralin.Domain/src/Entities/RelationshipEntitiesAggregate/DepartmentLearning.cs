/*
 * Links one department to one learning path through two Guid keys and their navigation properties;
 * nothing in this class stops the same pair appearing twice.
 */
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.OrganizationAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class DepartmentLearning:BaseEntity
{
    //Foreign Keys
    public Guid DepartmentId { get; set; }
    //Navigation Properties
    public Department Department { get; set; }
    
    //Foreign Keys
    public Guid LearningPathId { get; set; }
    //Navigation Properties
    public LearningPath LearningPath { get; set; }
}
