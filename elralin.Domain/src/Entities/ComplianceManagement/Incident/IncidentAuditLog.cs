/*
 * Audit entry for one incident, recording who acted, when, which action, a description and an
 * optional JSON payload.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Shared.Abstractions;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.Incident
{
    /// <summary>
    /// Unlike most entities here, it does not implement IAuditableEntity and declares no CreatedAt
    /// or UpdatedAt; Timestamp is its own time field.
    /// </summary>
    public class IncidentAuditLog : BaseEntity, IAggregateRoot
    {
        [ForeignKey("Incident")]
        public Guid IncidentId { get; set; }
        
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        public DateTime Timestamp { get; set; }
        
        public string Description { get; set; } = string.Empty;
        
        public IncidentActionEnum Action { get; set; }
        
        /// <summary>
        /// Stored as raw text; nothing in this class parses it.
        /// </summary>
        public string? PayloadJson { get; set; }
        
        // Navigation Properties
        public Incident Incident { get; set; }
        public User User { get; set; }
    }
}
