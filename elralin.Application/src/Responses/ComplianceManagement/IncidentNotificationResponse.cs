/*
 * Describes one incident notification for display, with its type, priority, read flag, creation
 * time and an optional link to an incident.
 */
using elralin.Shared.Enums.ComplianceManagement;
namespace elralin.Application.Responses.ComplianceManagement
{
    public class IncidentNotificationResponse
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public NotificationTypeEnum Type { get; set; }
        public NotificationPriorityEnum Priority { get; set; }
        public bool IsRead { get; set; }
        public DateTime CreatedAt { get; set; }
        public string IncidentNumber { get; set; }
        public Guid? IncidentId { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null, so a notification with no labels still
        /// serialises Labels as [].
        /// </summary>
        public List<string> Labels { get; set; } = [];
    }
}
