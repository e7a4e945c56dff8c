/*
 * Note text attached to one incident, with a creator and a user link.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.Incident
{
    public class InvestigationNote : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// This key pairs with the Incident navigation; Incident.InvestigationNotes is the
        /// collection on the other side.
        /// </summary>
        [ForeignKey("Incident")]
        public Guid IncidentId { get; set; }
        
        public string Note { get; set; }
        
        /// <summary>
        /// There are two User navigations, so these attributes tell EF Core which key fills which,
        /// CreatedById for CreatedBy and UserId for User.
        /// </summary>
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        
        // Navigation Properties
        public Incident Incident { get; set; }
        public User CreatedBy { get; set; }
        public User User { get; set; }
    }
}
