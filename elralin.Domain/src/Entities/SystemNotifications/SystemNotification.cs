using System.Text.Json;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.SystemNotifications;

/// <summary>
/// A notification for one user; each delivery channel (email, in-app) has its own
/// SystemNotificationDelivery row.
/// </summary>
public class SystemNotification : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid UserId { get; set; }
    public User? User { get; set; }

    public SystemNotificationTypeEnum NotificationType { get; set; }
    public NotificationAudienceEnum Audience { get; set; }
    public NotificationModuleEnum Module { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public NotificationPriorityEnum Priority { get; set; }
    /// <summary>
    /// Labels stored as a JSON array of strings; set through SetLabels.
    /// </summary>
    public string? LabelsJson { get; set; }
    public string TriggeringEvent { get; set; }

    // The item the notification is about
    public string? AssociatedItemType { get; set; }
    public Guid? AssociatedItemId { get; set; }
    public string? AssociatedItemTitle { get; set; }

    public DateTime GeneratedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    public ICollection<SystemNotificationDelivery> Deliveries { get; set; } = new List<SystemNotificationDelivery>();

    public void SetLabels(IEnumerable<string> labels) => LabelsJson = JsonSerializer.Serialize(labels);
}
