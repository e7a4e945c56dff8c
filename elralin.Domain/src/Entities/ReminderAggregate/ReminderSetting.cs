using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.ReminderAggregate;

/// <summary>
/// One send time of a reminder; settings are processed in Index order.
/// </summary>
public class ReminderSetting : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public int Index { get; set; }
    public ReminderTimeEnum ReminderTime { get; set; }

    // Foreign keys
    public Guid ReminderId { get; set; }
    public Guid UserId { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public Reminder Reminder { get; set; } = null!;
    public User User { get; set; } = null!;
}
