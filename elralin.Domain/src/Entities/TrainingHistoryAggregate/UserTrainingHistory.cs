using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of assigning a training to a user.
    /// </summary>
    public class UserTrainingHistory : BaseEntity, IAuditableEntity
    {
        /// <summary>
        /// The original UserTraining ID this history entry is created from.
        /// </summary>
        public Guid SourceUserTrainingId { get; set; }

        /// <summary>
        /// The TrainingHistory snapshot ID that is being assigned.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// The user ID to which the training is assigned.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Timestamps of the history row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public TrainingHistory TrainingHistory { get; set; } = null!;
        /// <summary>
        /// The live user, so user details are not frozen by this row.
        /// </summary>
        public User User { get; set; } = null!;
    }
}
