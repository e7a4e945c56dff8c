using elralin.Domain.Entities.TeamAggregate;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of assigning a training to a team.
    /// </summary>
    public class TeamTrainingHistory : BaseEntity, IAuditableEntity
    {
        /// <summary>
        /// The original TeamTraining ID this history entry is created from.
        /// </summary>
        public Guid SourceTeamTrainingId { get; set; }

        /// <summary>
        /// The TrainingHistory snapshot ID that is being assigned.
        /// </summary>
        public Guid TrainingHistoryId { get; set; }

        /// <summary>
        /// The team ID to which the training is assigned.
        /// </summary>
        public Guid TeamId { get; set; }

        /// <summary>
        /// Timestamps of the history row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Frozen training snapshot; the Team navigation points to the live team.
        /// </summary>
        public TrainingHistory TrainingHistory { get; set; } = null!;
        /// <summary>
        /// The live team, so team membership is not preserved by this row.
        /// </summary>
        public Team Team { get; set; } = null!;
    }
}
