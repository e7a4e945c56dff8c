using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.Training;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of a training entity, capturing details and state at a specific time.
    /// </summary>
    public class TrainingHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// ID of the original Training record.
        /// </summary>
        public Guid SourceTrainingId { get; set; }

        /// <summary>
        /// ID of the current TrainingAuditLog version this history entry is linked to.
        /// </summary>
        public Guid? TrainingAuditLogId { get; set; }

        /// <summary>
        /// Version of the training snapshot.
        /// </summary>
        public string? Version { get; set; }

        /// <summary>
        /// Title of the training.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Predefined categories for organizing training materials.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public TrainingCategoryEnum Category { get; set; }

        /// <summary>
        /// Description text providing a summary or details of the training.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Duration of the training (e.g., in minutes or hours).
        /// </summary>
        public string? Duration { get; set; }

        /// <summary>
        /// Indicates the type of training (simple or advanced).
        /// </summary>
        public TrainingTypeSimpleAdvncEnum TrainingType { get; set; } = TrainingTypeSimpleAdvncEnum.Simple;

        /// <summary>
        /// Cover image file name or URL representing the training content.
        /// </summary>
        public string? CoverImage { get; set; }

        /// <summary>
        /// Type of assignee this training is assigned to.
        /// Enum value matching the assignment scope.
        /// </summary>
        public TrainingAssigneeTypeEnum? AssigneeType { get; set; }

        /// <summary>
        /// Flag stating if an certificate is awarded upon training completion.
        /// </summary>
        public bool? HasCertificate { get; set; }

        /// <summary>
        /// Flag stating if an attestation is required upon training completion.
        /// </summary>
        public bool? HasAttestation { get; set; }

        /// <summary>
        /// Text to attest to, required if HasAttestation is true.
        /// </summary>
        public string? AttestationText { get; set; }

        /// <summary>
        /// Defines if the content is allowed to be copied by the user.
        /// </summary>
        public bool CanCopy { get; set; }

        /// <summary>
        /// Flag stating if a watermark is applied to the training content.
        /// </summary>
        public bool HasWatermark { get; set; }

        /// <summary>
        /// Defines if the content can be read aloud by the user.
        /// </summary>
        public bool CanReadAloud { get; set; }

        /// <summary>
        /// Current publishing and visibility status of the training.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public TrainingStatusEnum Status { get; set; } = TrainingStatusEnum.Draft;

        /// <summary>
        /// String representation of the Status (retained for compatibility).
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public string? StatusString { get; set; }

        /// <summary>
        /// Indicates whether the training is being assigned to multiple individuals.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public TrainingInitiatedTypeEnum InitiatedType { get; set; } = TrainingInitiatedTypeEnum.Created;

        /// <summary>
        /// User's progress status for this training.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public TrainingProgressStatus ProgressStatus { get; set; } = TrainingProgressStatus.NotStarted;

        /// <summary>
        /// Foreign key linking to the user the training is assigned to.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Foreign key linking to a certificate awarded by the training (can be Empty).
        /// </summary>
        public Guid? CertificateId { get; set; }

        /// <summary>
        /// Date and time when the training is scheduled to take place (can be Null).
        /// </summary>
        public DateTime? ScheduledAt { get; set; }

        /// <summary>
        /// Foreign key linking to the user who created the training.
        /// </summary>
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }

        /// <summary>
        /// Foreign key linking to an optional assessment tied to this training.
        /// </summary>
        public Guid? AssessmentId { get; set; }

        /// <summary>
        /// Row timestamps; the snapshot content is kept in SnapshotJson and the copied fields.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// JSON snapshot of the Training details as captured at the time of history recording.
        /// This is read-only and immutable; does not reflect changes after recording.
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string? SnapshotJson { get; set; }

        /// <summary>
        /// Indicates whether this history entry represents the current version.
        /// </summary>
        public bool IsCurrentVersion { get; set; } = false;

        // === Navigation Properties ===
        public TrainingAuditLog? TrainingAuditLog { get; set; }
        /// <summary>
        /// Navigation names drop the History suffix, but every target here is a snapshot type.
        /// </summary>
        public AssessmentHistory? Assessment { get; set; }
        /// <summary>
        /// The certificate snapshot for this training; null when none was captured.
        /// </summary>
        public CertificateHistory? Certificate { get; set; }
        /// <summary>
        /// User and CreatedBy both point to live User rows, through UserId and CreatedById.
        /// </summary>
        public User User { get; set; } = null!;
        public User CreatedBy { get; set; } = null!;
        /// <summary>
        /// Module snapshots ordered by their Index value, not by insertion order.
        /// </summary>
        public ICollection<TrainingModuleHistory> Modules { get; set; }
        /// <summary>
        /// At most one reminder snapshot per training snapshot.
        /// </summary>
        public TrainingReminderHistory? TrainingReminder { get; set; }
        /// <summary>
        /// The assignment snapshots for users, departments and teams all point back to this
        /// training snapshot.
        /// </summary>
        public ICollection<UserTrainingHistory> UserTrainings { get; set; }
        public ICollection<DepartmentTrainingHistory> DepartmentTrainings { get; set; }
        public ICollection<TeamTrainingHistory> TeamTrainings { get; set; }
    }
}
