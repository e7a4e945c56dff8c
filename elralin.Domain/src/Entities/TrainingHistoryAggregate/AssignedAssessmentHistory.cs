/*
 * Assignment of an assessment to a user, tracking when it was assigned, started and completed, its
 * retake rules and the score obtained against the total. It can hang off an assigned training or
 * an assigned module record, both optional, and holds the attempts made under it. The two status
 * enums are kept as text, and a free-form JSON snapshot sits in an unbounded text column.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;


namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssignedAssessmentHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public Guid SourceAssignedAssessmentId { get; set; }
    public Guid? AssignedTrainingHistoryId { get; set; }
    public Guid? AssignedTrainingModuleHistoryId { get; set; }
    public Guid? AssessmentHistoryId { get; set; }
    public DateTime? AssignedAt { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public Guid? UserId { get; set; }
    public bool IsRetakeEnabled { get; set; }
    public string? RetakeDelay { get; set; } // Optional: Define how long to wait before retake
    public string? TimeTaken { get; set; }
    public double PassingPercentage { get; set; }
    public int MaxAttemptCount { get; set; }
    /// <summary>
    /// Counts attempts made so far, next to the MaxAttemptCount limit above; both are plain ints
    /// with no bounds enforced here.
    /// </summary>
    public int CurrentAttemptCount { get; set; }
    public int TotalScore { get; set; }
    public int ObtainedScore { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public TrainingProgressStatus ProgressStatus { get; set; }

    /// <summary>
    /// Nullable, so a row can hold no assessment status at all, which maps to a null column.
    /// </summary>
    [Column(TypeName = "nvarchar(100)")]
    public AssessmentStatusEnum? AssessmentStatus { get; set; }

    [Column(TypeName = "nvarchar(max)")]
    public string? SnapshotJson { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public User User { get; set; }
    public AssignedTrainingHistory AssignedTrainingHistory { get; set; }
    public AssignedTrainingModuleHistory AssignedTrainingModuleHistory { get; set; }
    public AssessmentHistory Assessment { get; set; }
    public ICollection<AssignedAssessmentAttemptHistory> AssignedAssessmentAttempts { get; set; }
}
