/*
 * Assigns one training to one location with audit timestamps; both keys are non-nullable Guids, so
 * an unset key reads as a default Guid rather than null.
 */
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class LocationTraining:BaseEntity, IAuditableEntity
{
    //Foreign Keys
    public Guid LocationId { get; set; }
    //Navigation Properties
    public Location Location { get; set; }
    
    //Foreign Keys
    public Guid TrainingId { get; set; }
    //Navigation Properties
    public Training Training { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
