/*
 * Links one user to one training with audit timestamps; it holds none of the progress, scoring or
 * certificate fields that AssignedTraining keeps for a user's training.
 */
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class UserTraining:BaseEntity, IAuditableEntity
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
    
    //Foreign Keys
    public Guid TrainingId { get; set; }
    //Navigation Properties
    public Training Training { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
