/*
 * Carries the fields for creating one in-app system notification: recipient, texts, classification
 * enums, an optional associated item and labels; the agreement handler fills one and passes it to
 * ISystemNotificationService.
 */
using elralin.Application.Responses;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using NotificationPriorityEnum = elralin.Shared.Enums.ComplianceManagement.NotificationPriorityEnum;

namespace elralin.Application.Interfaces;

public class CreateSystemNotificationRequest
{
    public Guid UserId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public SystemNotificationTypeEnum NotificationType { get; set; }
    public NotificationModuleEnum Module { get; set; }
    public NotificationAudienceEnum Audience { get; set; }
    public NotificationPriorityEnum Priority { get; set; } = NotificationPriorityEnum.Medium;
    public string? AssociatedItemType { get; set; }
    public Guid? AssociatedItemId { get; set; }
    public string? AssociatedItemTitle { get; set; }
    public List<string> Labels { get; set; } = new();
    public string TriggeringEvent { get; set; } = string.Empty;
    public string EmailSubject { get; set; } = string.Empty;
    public string EmailBody { get; set; } = string.Empty;
}
