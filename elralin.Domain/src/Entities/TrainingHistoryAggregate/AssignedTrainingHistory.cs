using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Represents a historical snapshot of a training instance assigned to users,
    /// preserving the assignment and progress state at the time of recording.
    /// </summary>
    public class AssignedTrainingHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// ID of the original AssignedTraining record.
        /// </summary>
        public Guid SourceAssignedTrainingId { get; set; }

        /// <summary>
        /// ID of the history snapshot of the training.
        /// </summary>
        public Guid? TrainingHistoryId { get; set; }

        /// <summary>
        /// User ID who was assigned the training.
        /// </summary>
        public Guid AssignedToId { get; set; }

        /// <summary>
        /// User ID who assigned the training.
        /// </summary>
        public Guid AssignedById { get; set; }

        /// <summary>
        /// Version label copied onto this snapshot; it is free text, so it is compared as a string,
        /// not ordered numerically.
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// These timestamps are nullable because a snapshot can be taken before the user has
        /// started, completed or attested.
        /// </summary>
        public DateTime? AssignedAt { get; set; }
        public DateTime? StartedAt { get; set; }
        public DateTime? CompletedAt { get; set; }
        public DateTime? AttestedAt { get; set; }

        /// <summary>
        /// Defaults to Pending, so a snapshot created without an explicit value never appears
        /// as attested.
        /// </summary>
        public AttestationStatusEnum AttestationStatus { get; set; } = AttestationStatusEnum.Pending;
        public string? SignaturePath { get; set; }
        /// <summary>
        /// Duration kept as text exactly as recorded; it is not parsed here.
        /// </summary>
        public string? TimeTaken { get; set; }
        /// <summary>
        /// Pass threshold in force when the snapshot was taken. For example, 80 with TotalScore 50
        /// means ObtainedScore must reach 40.
        /// </summary>
        public double PassingPercentage { get; set; }
        /// <summary>
        /// Attempt limit and counter are copied together, so a later change to the limit does not
        /// rewrite what this snapshot allowed.
        /// </summary>
        public int MaxAttemptCount { get; set; }
        /// <summary>
        /// Retake wait period kept as text; the format is whatever the source record held.
        /// </summary>
        public string RetakeDelay { get; set; }
        public int CurrentAttemptCount { get; set; }
        /// <summary>
        /// Raw score totals; a percentage is ObtainedScore / TotalScore * 100, so a TotalScore of 0
        /// must be handled before dividing.
        /// </summary>
        public int TotalScore { get; set; }
        public int ObtainedScore { get; set; }

        /// <summary>
        /// The nvarchar column type makes EF Core store the enum by its member name, so renaming a
        /// member breaks reading older rows.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public TrainingProgressStatus ProgressStatus { get; set; }

        /// <summary>
        /// Text form of the progress status, kept beside the enum column; the two are not tied
        /// together here.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public string? ProgressStatusString { get; set; }

        /// <summary>
        /// Also stored by name; null means no assessment status was recorded.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public AssessmentStatusEnum? TrainingStatus { get; set; }

        /// <summary>
        /// Status of the assigned assessment (if any) at time of history recording.
        /// </summary>
        public AssessmentStatusEnum? AssignedAssessmentStatus { get; set; }
        /// <summary>
        /// The assessment fields are nullable because a training may have no assessment attached.
        /// </summary>
        public TrainingProgressStatus? AssignedAssessmentProgressStatus { get; set; }
        public DateTime? AssignedAssessmentCompletedAt { get; set; }
        public DateTime? AssignedAssessmentStartedAt { get; set; }
        public string? AssignedAssessmentTimeTaken { get; set; }

        /// <summary>
        /// ID of the user who made the change resulting in this history.
        /// </summary>
        public Guid? ChangedById { get; set; }

        /// <summary>
        /// Timestamp when this history snapshot was created.
        /// </summary>
        public DateTime ChangedAt { get; set; }

        /// <summary>
        /// JSON snapshot of AssignedTraining details at history recording.
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string? SnapshotJson { get; set; }

        /// <summary>
        /// Indicates whether this history entry represents the current version.
        /// </summary>
        public bool IsCurrentVersion { get; set; } = false;

        /// <summary>
        /// Null until the snapshot row is edited; CreatedAt is always set.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===

        [ForeignKey("SourceAssignedTrainingId")]
        public AssignedTraining AssignedTraining { get; set; } = null!;
        /// <summary>
        /// No key attribute here, so EF Core pairs this with TrainingHistoryId by naming
        /// convention.
        /// </summary>
        public TrainingHistory Training { get; set; } = null!;
        /// <summary>
        /// Two User navigations on one type; EF Core pairs them with AssignedToId and AssignedById
        /// by name.
        /// </summary>
        public User AssignedTo { get; set; } = null!;
        public User AssignedBy { get; set; } = null!;
        /// <summary>
        /// Module snapshots that belong to this assignment snapshot through
        /// AssignedTrainingHistoryId.
        /// </summary>
        public ICollection<AssignedTrainingModuleHistory> AssignedModules { get; set; }
    }
}
