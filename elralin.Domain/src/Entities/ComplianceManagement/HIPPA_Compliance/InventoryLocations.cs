/*
 * Join row tying one Inventory to one Location, matching the InventoryLocations collection on
 * Inventory; both Guid keys are required.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class InventoryLocations : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        [ForeignKey("Inventory")]
        public Guid InventoryId { get; set; }
        [ForeignKey("Location")]
        public Guid LocationId { get; set; }
        public DateTime? UpdatedAt { get; set; }
        
        public DateTime CreatedAt { get; set; }
        
        public Inventory Inventory { get; set; }
        public Location Location { get; set; }
    }
}
