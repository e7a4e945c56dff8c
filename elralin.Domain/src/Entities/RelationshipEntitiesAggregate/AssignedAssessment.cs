/*
 * Tracks one assessment given to one user, with its timing, retake and attempt limits, scores and
 * status. It may belong to an assigned training module through the nullable
 * AssignedTrainingModuleId or stand alone, and each try is kept as an AssignedAssessmentAttempts
 * row in its collection.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class AssignedAssessment : BaseEntity, IAuditableEntity
{
    public DateTime? AssignedAt { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public bool IsRetakeEnabled { get; set; } = false;
    public string? RetakeDelay { get; set; }
    public string TimeTaken { get; set; }
    public double PassingPercentage { get; set; } = 0;
    public int MaxAttemptCount { get; set; } = 0;
    public int CurrentAttemptCount { get; set; } = 0;
    /// <summary>
    /// Both scores are int, so a percentage to compare with PassingPercentage needs a cast before
    /// dividing: 7 / 10 in int arithmetic gives 0, while 7.0 / 10 gives 0.7.
    /// </summary>
    public int TotalScore { get; set; } = 0;
    public int ObtainedScore { get; set; } = 0;
    [Column(TypeName = "nvarchar(100)")]
    public TrainingProgressStatus ProgressStatus { get; set; }
    [Column(TypeName = "nvarchar(100)")]
    public AssessmentStatusEnum? AssessmentStatus { get; set; }

    //Foreign Keys
    public Guid? AssignedTrainingModuleId { get; set; }
    public Guid AssessmentId { get; set; }
    public Guid UserId { get; set; }
    
    //Audition Properties
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    
    
    //Navigation Properties
    public AssignedTrainingModule AssignedTrainingModule { get; set; }
    
    /// <summary>
    /// Starts as an empty list, so attempts can be added without a null check.
    /// </summary>
    public ICollection<AssignedAssessmentAttempts> AssignedAssessmentAttempts { get; set; } = new List<AssignedAssessmentAttempts>();
    
    public Assessment Assessment { get; set; }
    
    public User User { get; set; }
}
