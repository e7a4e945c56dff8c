/*
 * Tags one learning path with one category and keeps creation and update times; adding a category
 * means adding a row, and removing one means deleting that row.
 */
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class LearningPathCategory:BaseEntity, IAuditableEntity
{
    //Foreign Keys
    public Guid LearningPathId { get; set; }
    public LearningPath LearningPath { get; set; }
    public Guid CategoryId { get; set; }
    public Category Category { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
