/*
 * Notification for a user, optionally tied to an incident, with a type, a priority, a read flag
 * and labels. The labels are kept as a JSON string, which GetLabels and SetLabels convert to and
 * from a list of strings.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.Incident
{
    public class IncidentNotification : BaseEntity, IAggregateRoot, IAuditableEntity
    {
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        /// <summary>
        /// The key is nullable, so a notification can exist with no incident.
        /// </summary>
        [ForeignKey("Incident")]
        public Guid? IncidentId { get; set; }
        
        public string Title { get; set; }
        public string Description { get; set; }
        public NotificationTypeEnum Type { get; set; }
        public NotificationPriorityEnum Priority { get; set; }
        
        public bool IsRead { get; set; }
        public string? IncidentNumber { get; set; }
        
        public string? LabelsJson { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        
        // Navigation Properties
        public User User { get; set; }
        public Incident Incident { get; set; }
        
        // Helper methods for labels
        public List<string> GetLabels()
        {
            // Null, empty or whitespace-only text yields an empty list without any parsing.
            if (string.IsNullOrWhiteSpace(LabelsJson))
                return new List<string>();
                
            try
            {
                // Parses a JSON array, so an array of two strings returns a two-item list, and the
                // JSON literal null becomes an empty list. Each call builds a new list, so editing
                // the result does not change LabelsJson until SetLabels is called.
                return System.Text.Json.JsonSerializer.Deserialize<List<string>>(LabelsJson) ?? new List<string>();
            }
            catch
            {
                // Any parse failure, such as malformed text or an array of numbers, also returns
                // an empty list instead of throwing.
                return new List<string>();
            }
        }
        
        public void SetLabels(List<string> labels)
        {
            // A null or empty list clears LabelsJson to null instead of storing an empty array;
            // GetLabels then returns an empty list, so the round trip still holds.
            if (labels == null || labels.Count == 0)
            {
                LabelsJson = null;
                return;
            }
            
            LabelsJson = System.Text.Json.JsonSerializer.Serialize(labels);
        }
    }
}
