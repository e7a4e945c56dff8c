using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Represents the history of assigning an assessment to a user.
    /// </summary>
    public class UserAssessmentHistory : BaseEntity, IAuditableEntity
    {
        /// <summary>
        /// The original UserAssessment ID this history entry is created from.
        /// </summary>
        public Guid SourceUserAssessmentId { get; set; }

        /// <summary>
        /// The AssessmentHistory snapshot ID that is being assigned.
        /// </summary>
        public Guid AssessmentHistoryId { get; set; }

        /// <summary>
        /// The user ID to which the assessment is assigned.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Timestamps of the history row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Frozen assessment snapshot; User points to the live user.
        /// </summary>
        public AssessmentHistory AssessmentHistory { get; set; } = null!;
        /// <summary>
        /// The live user, so user details are not frozen by this row.
        /// </summary>
        public User User { get; set; } = null!;
    }
}
