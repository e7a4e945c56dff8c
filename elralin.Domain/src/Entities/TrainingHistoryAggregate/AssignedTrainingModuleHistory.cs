using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of a user's progress on an assigned training module,
    /// capturing state and timing before a change.
    /// </summary>
    public class AssignedTrainingModuleHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// ID of the assigned training record (AssignedTrainingModule) this history entry refers to.
        /// </summary>
        public Guid SourceAssignedTrainingModuleId { get; set; }

        /// <summary>
        /// ID of the assigned training history record this module belongs to.
        /// </summary>
        public Guid AssignedTrainingHistoryId { get; set; }

        /// <summary>
        /// ID of the training module history snapshot.
        /// </summary>
        public Guid? TrainingModuleHistoryId { get; set; }

        /// <summary>
        /// Time and dates copied from the module progress at snapshot time; null when the step
        /// never happened.
        /// </summary>
        public string? TimeTaken { get; set; }
        public DateTime? StartedAt { get; set; }
        public DateTime? CompletedAt { get; set; }

        /// <summary>
        /// Stored by member name and defaults to NotStarted when no status is copied.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public TrainingProgressStatus Status { get; set; } = TrainingProgressStatus.NotStarted;

        /// <summary>
        /// Null when the module has no assessment or none was recorded.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public AssessmentStatusEnum? AssessmentStatus { get; set; }

        /// <summary>
        /// JSON snapshot of the assigned module state before recording history.
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string? SnapshotJson { get; set; }

        /// <summary>
        /// Audit timestamps of the history row itself, not of the module progress.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public AssignedTrainingHistory AssignedTrainingHistory { get; set; } = null!;
        /// <summary>
        /// Optional because TrainingModuleHistoryId is nullable; it can be empty when no module
        /// snapshot was linked.
        /// </summary>
        public TrainingModuleHistory TrainingModule { get; set; } = null!;

        /// <summary>
        /// Assessment snapshots recorded under this module snapshot.
        /// </summary>
        public ICollection<AssignedAssessmentHistory> AssignedAssessments { get; set; }
    }
}
