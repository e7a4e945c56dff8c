using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.SystemNotifications;

/// <summary>
/// Delivery state of a notification on one channel. For in-app rows, ReadAt and DismissedAt record
/// what the user did with it.
/// </summary>
public class SystemNotificationDelivery : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid SystemNotificationId { get; set; }
    public SystemNotification SystemNotification { get; set; }

    public DeliveryChannelEnum DeliveryChannel { get; set; }
    public DeliveryStatusEnum DeliveryStatus { get; set; }
    public DateTime? DeliveredAt { get; set; }
    public DateTime? ReadAt { get; set; }
    public DateTime? DismissedAt { get; set; }
    public string? ErrorMessage { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
