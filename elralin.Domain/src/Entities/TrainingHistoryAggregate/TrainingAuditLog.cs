using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Stores a versioned audit log for a training record or training history record,
    /// capturing changes along with references to related entities and versioning metadata.
    /// </summary>
    public class TrainingAuditLog : BaseEntity, IAggregateRoot, IMediaAttachmentable
    {
        /// <summary>
        /// The Training ID that this audit entry is related to (for "Training" created/edited events).
        /// </summary>
        public Guid? TrainingId { get; set; }

        /// <summary>
        /// The TrainingHistory ID that this audit entry is related to (for "TrainingHistory" created/edited events).
        /// </summary>
        public Guid? TrainingHistoryId { get; set; }

        /// <summary>
        /// The Assessment ID that this audit entry is related to (for "Assessment" created/edited events).
        /// </summary>
        public Guid? AssessmentId { get; set; }

        /// <summary>
        /// The AssessmentHistory ID that this audit entry is related to (for "AssessmentHistory" created/edited events).
        /// </summary>
        public Guid? AssessmentHistoryId { get; set; }

        /// <summary>
        /// User ID who triggered this audit event.
        /// </summary>
        public Guid CreatedById { get; set; }

        /// <summary>
        /// Timestamp when this audit entry was recorded.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Indicates if this training or assessment requires re-assessment.
        /// </summary>
        public bool RequiresReAssessment { get; set; } = false;

        /// <summary>
        /// Version string for the training or assessment at the time of this revision.
        /// </summary>
        public string Version { get; set; } = "";

        /// <summary>
        /// Describes the revision type (Structural, Contextual, Administrative).
        /// </summary>
        public TrainingRevisionType RevisionType { get; set; }

        /// <summary>
        /// Summary describing what was changed in this revision.
        /// </summary>
        public string? RevisionSummary { get; set; }

        /// <summary>
        /// Serialized JSON snapshot of the entire entity (Training or Assessment) at this point in history.
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string? SnapshotJson { get; set; }

        /// <summary>
        /// Serialized JSON of the list or dictionary of changed fields.
        /// E.g. { "Title": ["Old Title", "New Title"], "Duration": ["45m", "50m"] }
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string? ChangedFieldsJson { get; set; }

        // === Navigation Properties ===
        public Guid UserId { get; set; }
        /// <summary>
        /// Kept alongside CreatedBy; both are plain User navigations, mapped through UserId and
        /// CreatedById.
        /// </summary>
        public User User { get; set; } = null!;

        /// <summary>
        /// A log entry refers to a live Training or to a TrainingHistory snapshot; the unused side
        /// stays null.
        /// </summary>
        public Training? Training { get; set; }
        public TrainingHistory? TrainingHistory { get; set; }

        /// <summary>
        /// The same pattern for assessments: a live Assessment or its snapshot, with the other side
        /// null.
        /// </summary>
        public Assessment? Assessment { get; set; }
        public AssessmentHistory? AssessmentHistory { get; set; }
        /// <summary>
        /// The user who triggered the event, through CreatedById.
        /// </summary>
        public User CreatedBy { get; set; } = null!;
    }
}
