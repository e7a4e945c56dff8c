/*
 * Describes one audit log entry for an incident: who acted and when, the action as both an
 * IncidentActionEnum and its display name, a ready-made description, and an optional JSON payload.
 */
using elralin.Shared.Enums.ComplianceManagement;


namespace elralin.Application.Responses.ComplianceManagement
{
    public class IncidentAuditLogResponse
    {
        public Guid Id { get; set; }
        public Guid IncidentId { get; set; }
        public string UserName { get; set; } = string.Empty;
        public Guid UserId { get; set; }

        public DateTime Timestamp { get; set; }
        public IncidentActionEnum Action { get; set; }
        public string ActionDisplayName { get; set; } = string.Empty; // Display name for the action
        public string Description { get; set; } = string.Empty; // Pre-formatted description
        public string? PayloadJson { get; set; }
    }
}
