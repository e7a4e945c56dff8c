/*
 * Stores one try at an assigned assessment: its number, score, time taken and resulting status,
 * with the per-question results of that try.
 */
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class AssignedAssessmentAttempts : BaseEntity, IAuditableEntity
{
    public int Score { get; set; }
    public int Attempt { get; set; }
    public string TimeTaken { get; set; }
    public AssessmentStatusEnum Status { get; set; }
    
    //Foreign Keys
    public Guid? AssignedAssessmentId { get; set; }
    
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
        
        
    //Navigation Properties
    public AssignedAssessment AssignedAssessment { get; set; }
    /// <summary>
    /// Not initialized, so it is null until assigned or loaded; check it before adding results.
    /// </summary>
    public ICollection<AssessmentResult>  AssessmentResults { get; set; }
}
