/*
 * Tracks one module of an assigned training for its learner: time taken, start and completion,
 * progress and assessment status. It belongs to exactly one AssignedTraining and one
 * TrainingModule, and assessments attached to the module link back through
 * AssignedAssessment.AssignedTrainingModuleId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class AssignedTrainingModule : BaseEntity, IAuditableEntity
{
    public string? TimeTaken { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    [Column(TypeName = "nvarchar(100)")]
    public TrainingProgressStatus Status { get; set; }
    [Column(TypeName = "nvarchar(100)")]
    public AssessmentStatusEnum? AssessmentStatus { get; set; }
   
    // Foreign Keys
    public Guid AssignedTrainingId { get; set; }
    public Guid TrainingModuleId { get; set; }
    
    
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    
    //Navigation Properties
    public AssignedTraining AssignedTraining { get; set; } = null!;
    public TrainingModule TrainingModule { get; set; } = null!;
    public ICollection<AssignedAssessment>? AssignedAssessments { get; set; }
}
