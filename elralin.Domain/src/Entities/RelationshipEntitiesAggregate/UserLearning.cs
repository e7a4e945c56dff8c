/*
 * Links one user to one learning path and records creation and update times; UpdatedAt is nullable
 * and stays null until a value is assigned.
 */
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class UserLearning:BaseEntity, IAuditableEntity
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
    
    //Foreign Keys
    public Guid LearningPathId { get; set; }
    //Navigation Properties
    public LearningPath LearningPath { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
