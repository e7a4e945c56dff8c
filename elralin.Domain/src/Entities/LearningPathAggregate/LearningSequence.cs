using elralin.Domain.Entities.TrainingAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.LearningPathAggregate;

/// <summary>
/// One step of a learning path, pointing at a training.
/// </summary>
public class LearningSequence : BaseEntity, IAggregateRoot, IAuditableEntity
{
    /// <summary>
    /// Zero-based position of the step within its learning path.
    /// </summary>
    public int Index { get; set; }
    public TrainingCategoryEnum Category { get; set; }

    // Foreign keys
    public Guid LearningPathId { get; set; }
    public Guid TrainingId { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public LearningPath LearningPath { get; set; } = null!;
    public Training Training { get; set; } = null!;
}
