using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.ReminderAggregate;

/// <summary>
/// A reminder for a training, knowledge assessment or learning path; ReminderType says which of
/// TrainingId, AssessmentId or LearningPathId is set.
/// </summary>
public class Reminder : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public ReminderTypeEnum ReminderType { get; set; }
    public string NotificationMethod { get; set; }
    public string? RecurrencePattern { get; set; }
    public string? Description { get; set; }

    // Foreign keys
    public Guid? TrainingId { get; set; }
    public Guid? AssessmentId { get; set; }
    public Guid? LearningPathId { get; set; }
    public Guid UserId { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public Training? Training { get; set; }
    /// <summary>
    /// Inverse of Assessment.Reminder.
    /// </summary>
    public Assessment? Assessment { get; set; }
    public LearningPath? LearningPath { get; set; }
    public User User { get; set; } = null!;
    public ICollection<ReminderSetting> ReminderSettings { get; set; } = new List<ReminderSetting>();
}
