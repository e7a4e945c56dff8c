/*
 * Links one location to one learning path, so a path shared by several locations needs one row for
 * each location.
 */
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.OrganizationAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class LocationLearning:BaseEntity
{
    //Foreign Keys
    public Guid LocationId { get; set; }
    //Navigation Properties
    public Location Location { get; set; }
    
    //Foreign Keys
    public Guid LearningPathId { get; set; }
    //Navigation Properties
    public LearningPath LearningPath { get; set; }
}
