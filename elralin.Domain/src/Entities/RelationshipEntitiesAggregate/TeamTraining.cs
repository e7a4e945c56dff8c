/*
 * Assigns one training to one team with creation and update times; both foreign keys are
 * non-nullable Guids, so every row names a team and a training.
 */
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class TeamTraining:BaseEntity, IAuditableEntity
{
    //Foreign Keys
    public Guid TeamId { get; set; }
    //Navigation Properties
    public Team Team { get; set; }
    
    //Foreign Keys
    public Guid TrainingId { get; set; }
    //Navigation Properties
    public Training Training { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
