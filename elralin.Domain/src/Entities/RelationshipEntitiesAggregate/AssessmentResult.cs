/*
 * Holds one answered assessment question: the answer text, whether it was correct and the points
 * it earned, tied to its question through AssessmentQuestionId.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class AssessmentResult : BaseEntity, IAuditableEntity
{
    public Guid AssessmentQuestionId { get; set; }
    /// <summary>
    /// Nullable, so a result row may carry no answer text.
    /// </summary>
    public string? Answer { get; set; } 
    public bool IsCorrect { get; set; } 
    public int Score  { get; set; }
    
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    
        
    //Navigation Properties
    public AssessmentQuestion AssessmentQuestion { get; set; }
}
