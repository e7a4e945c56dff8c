/*
 * Tags one assessment with one category and records creation and update times; an assessment gains
 * several categories through several rows of this type.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.CategoryAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class KnowledgeAssessmentCategory:BaseEntity, IAuditableEntity
{
    //Foreign Keys
    public Guid AssessmentId { get; set; }
    public Assessment Assessment { get; set; }
    public Guid CategoryId { get; set; }
    public Category Category { get; set; }
        
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
