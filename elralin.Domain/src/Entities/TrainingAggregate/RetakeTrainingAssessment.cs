/*
 * Models a request to retake either an assigned training or an assigned assessment, with
 * requester, reviewer, both reasons and review time. Both assignment keys are nullable, so a row
 * can reference either one.
 */
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.TrainingAggregate
{
    /// <summary>
    /// PURPOSE: Request entity to retake the specified training or assessment
    /// </summary>
    public class RetakeTrainingAssessment : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// The column type is declared as nvarchar(100) rather than an integer type, and the same
        /// applies to Status.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public RetakeType Type { get; set; } = RetakeType.Training;

        [Column(TypeName = "nvarchar(100)")]
        public RetakeStatus Status { get; set; } = RetakeStatus.Pending;

        /// <summary>
        /// Both reasons start as empty strings, so neither is null on a new instance.
        /// </summary>
        public string RequestReason { get; set; } = string.Empty;
        public string ReviewReason { get; set; } = string.Empty;

        public DateTime? ReviewedAt { get; set; }

        public Guid? UserId { get; set; }

        [ForeignKey("UserId")]
        public User User { get; set; } = null!;

        public Guid? ReviewedById { get; set; }

        [ForeignKey("ReviewedById")]
        public User ReviewedBy { get; set; } = null!;

        public Guid? AssignedTrainingId { get; set; }

        [ForeignKey("AssignedTrainingId")]
        public AssignedTraining AssignedTraining { get; set; } = null!;

        public Guid? AssessmentId { get; set; }

        /// <summary>
        /// The key is named AssessmentId, not AssignedAssessmentId, so this attribute is what binds
        /// it to the AssignedAssessment navigation.
        /// </summary>
        [ForeignKey("AssessmentId")]
        public AssignedAssessment AssignedAssessment { get; set; } = null!;

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
