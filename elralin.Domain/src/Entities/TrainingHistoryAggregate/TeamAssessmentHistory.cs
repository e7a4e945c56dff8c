using elralin.Domain.Entities.TeamAggregate;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Represents the history of assigning an assessment to a team.
    /// </summary>
    public class TeamAssessmentHistory : BaseEntity, IAuditableEntity
    {
        /// <summary>
        /// The original TeamAssessment ID this history entry is created from.
        /// </summary>
        public Guid SourceTeamAssessmentId { get; set; }

        /// <summary>
        /// The AssessmentHistory snapshot ID that is being assigned.
        /// </summary>
        public Guid AssessmentHistoryId { get; set; }

        /// <summary>
        /// The team ID to which the assessment is assigned.
        /// </summary>
        public Guid TeamId { get; set; }

        /// <summary>
        /// Timestamps of the history row.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Frozen assessment snapshot; the Team navigation points to the live team.
        /// </summary>
        public AssessmentHistory AssessmentHistory { get; set; } = null!;
        /// <summary>
        /// The live team, so team membership is not preserved by this row.
        /// </summary>
        public Team Team { get; set; } = null!;
    }
}
