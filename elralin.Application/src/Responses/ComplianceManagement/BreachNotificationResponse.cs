using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement
{
    /// <summary>
    /// One notification task for an incident. The enum fields carry the value, and the DisplayName
    /// strings are precomputed text for the client, so both must be kept in step.
    /// </summary>
    public class BreachNotificationResponse
    {
        public Guid Id { get; set; }
        public Guid IncidentId { get; set; }

        public BreachNotificationTypeEnum NotificationType { get; set; }

        /// <summary>
        /// Display name of the notification type (e.g., "Individual Notice (First-Class Mail)")
        /// </summary>
        public string NotificationTypeDisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Regulatory context (e.g., "HIPAA Individual & Media", "HIPAA Individual & HHS")
        /// </summary>
        public string RegulatoryContext { get; set; } = string.Empty;

        /// <summary>
        /// Optional custom Internal Deadline (user can add custom deadline)
        /// </summary>
        public DateTime? InternalDeadline { get; set; }

        /// <summary>
        /// Whether this notification is marked as Not Applicable
        /// </summary>
        public bool IsNotApplicable { get; set; }

        /// <summary>
        /// Optional note when notification is marked as Not Applicable
        /// </summary>
        public string? NotApplicableNote { get; set; }

        /// <summary>
        /// When this is Completed, CompletedDate is expected to be set, per its own summary.
        /// </summary>
        public BreachNotificationStatusEnum Status { get; set; }

        /// <summary>
        /// Display name of the status (e.g., "Not Started", "In Progress", "Completed")
        /// </summary>
        public string StatusDisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Completion date (required when Status is Completed)
        /// </summary>
        public DateTime? CompletedDate { get; set; }

        /// <summary>
        /// Mandatory note for user action
        /// </summary>
        public string? Note { get; set; }

        /// <summary>
        /// Null when no template resources apply to this notification type.
        /// </summary>
        public NotificationResources? Resources { get; set; }

        /// <summary>
        /// Visual indicator (green/yellow/red/-) based on status and deadlines
        /// </summary>
        public string Indicator { get; set; } = "-";
    }

    /// <summary>
    /// Both links are optional; a consumer must handle either being null on its own.
    /// </summary>
    public class NotificationResources
    {
        /// <summary>
        /// Links to official Notice Letter Template (e.g., HHS/OCR or FTC sample letter)
        /// </summary>
        public string? TemplateLink { get; set; }

        /// <summary>
        /// URL-encoded version of Template Link
        /// </summary>
        public string? OcrLink { get; set; }
    }

    /// <summary>
    /// Notifications defaults to an empty list, so an incident with no tasks serializes as []
    /// rather than null.
    /// </summary>
    public class BreachNotificationsResponse
    {
        public Guid IncidentId { get; set; }
        public List<BreachNotificationResponse> Notifications { get; set; } = new();
    }
}
