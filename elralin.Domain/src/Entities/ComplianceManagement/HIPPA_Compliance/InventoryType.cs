/*
 * Lookup row that gives an inventory type name, with creator and user links.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class InventoryType : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// This string has no initializer, so a new instance holds null until it is set.
        /// </summary>
        public string Type { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// These attributes pair the two User keys with their own navigations.
        /// </summary>
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        public User CreatedBy { get; set; }
        public User User { get; set; }
    }
}
