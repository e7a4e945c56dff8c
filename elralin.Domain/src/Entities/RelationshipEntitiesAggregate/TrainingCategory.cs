/*
 * Tags one training with one category and records when the tag was created and last updated; a
 * training in two categories is stored as two rows.
 */
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class TrainingCategory:BaseEntity, IAuditableEntity
{
    //Foreign Keys
    public Guid TrainingId { get; set; }
    //Navigation Properties
    public Training Training { get; set; }
    
    //Foreign Keys
    public Guid CategoryId { get; set; }
    //Navigation Properties
    public Category Category { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
