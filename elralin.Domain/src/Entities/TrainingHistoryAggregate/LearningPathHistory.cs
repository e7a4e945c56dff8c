using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Shared.Abstractions;
using System;

namespace elralin.Domain.Entities.TrainingHistoryAggregate
{
    /// <summary>
    /// Historical snapshot of linking a learning path to an assessment or training.
    /// </summary>
    public class LearningPathHistory : BaseEntity, IAuditableEntity
    {
        /// <summary>
        /// The original LearningPathAssessment or LearningPathTraining ID
        /// from which this history entry is created.
        /// </summary>
        public Guid SourceLearningPathId { get; set; }

        /// <summary>
        /// The AssessmentHistory or TrainingHistory snapshot ID
        /// that this learning path refers to.
        /// </summary>
        public Guid AssessmentHistoryId { get; set; }

        /// <summary>
        /// The learning path ID being mapped.
        /// </summary>
        public Guid LearningPathId { get; set; }

        /// <summary>
        /// The title of the learning path at the time of this recorded history.
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Title above is frozen, but LearningPathId still points to the live path.
        /// </summary>
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        // === Navigation Properties ===
        public AssessmentHistory AssessmentHistory { get; set; } = null!;
        /// <summary>
        /// Navigates to the current learning path, which may differ from the recorded Title.
        /// </summary>
        public LearningPath LearningPath { get; set; } = null!;
    }
}
