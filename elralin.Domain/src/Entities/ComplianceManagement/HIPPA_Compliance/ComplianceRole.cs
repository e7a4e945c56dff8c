/*
 * Named compliance role with a description, tied to one user by a required key; ComplianceOfficer
 * rows point to it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class ComplianceRole : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Name and Description start as empty strings rather than null.
        /// </summary>
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        public DateTime? UpdatedAt { get; set; }
        
        public DateTime CreatedAt { get; set; }
        
        public User User { get; set; }
    }
}
