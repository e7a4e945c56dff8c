using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Represents the history of retake requests for assigned trainings and assessments,
    /// capturing the historical state of each retake request including review information.
    /// </summary>
    public class RetakeTrainingAssessmentHistory : BaseEntity, IAggregateRoot, IAuditableEntity
    {
        /// <summary>
        /// ID of the original retake request being tracked
        /// </summary>
        public Guid SourceRetakeRequestId { get; set; }

        /// <summary>
        /// Assigned training history reference (set if this is a training retake)
        /// </summary>
        public Guid? AssignedTrainingHistoryId { get; set; }

        /// <summary>
        /// Assigned assessment history reference (set if this is an assessment retake)
        /// </summary>
        public Guid? AssignedAssessmentHistoryId { get; set; }

        /// <summary>
        /// Type of retake request: Training or Assessment
        /// </summary>
        public RetakeType Type { get; set; } = RetakeType.Training;

        /// <summary>
        /// Current status of the retake request
        /// </summary>
        public RetakeStatus Status { get; set; } = RetakeStatus.Pending;

        /// <summary>
        /// ID of the user who requested the retake
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// ID of the user who reviewed the request (optional until approved/rejected)
        /// </summary>
        public Guid? ReviewedById { get; set; }

        /// <summary>
        /// Timestamp when review was completed (set when status changes from Pending)
        /// </summary>
        public DateTime? ReviewedAt { get; set; }

        /// <summary>
        /// The review reason is empty until a reviewer decides; the request reason is required
        /// text.
        /// </summary>
        public string? ReviewReason { get; set; }
        public string RequestReason { get; set; }

        /// <summary>
        /// Row timestamps; ReviewedAt records the decision itself.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public AssignedTrainingHistory? AssignedTrainingHistory { get; set; }
        /// <summary>
        /// Only the navigation matching Type is expected to be set; the other stays null.
        /// </summary>
        public AssignedAssessmentHistory? AssignedAssessmentHistory { get; set; }
        /// <summary>
        /// Null while the request is still Pending.
        /// </summary>
        public User? ReviewedBy { get; set; }
    }
}
