/*
 * Inventory record with a name, contact fields, a type id, a free-text record estimate,
 * stored-data text and a risk level. It links to locations through InventoryLocations rows and to
 * two users.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class Inventory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string Name { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        /// <summary>
        /// Nullable int on the inventory itself, with no navigation attached to it in this class.
        /// </summary>
        public int? InventoryId { get; set; }
        /// <summary>
        /// Kept as a string here, whereas Asset keeps its record estimate as an enum.
        /// </summary>
        public string? EstimatedRecords { get; set; }
        public int InventoryTypeId { get; set; }
        public string? DataStored { get; set; }
        public RiskLevel RiskLevel { get; set; }
        
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        
        public User CreatedBy { get; set; }
        public User User { get; set; }
        /// <summary>
        /// Starts as an empty list; each InventoryLocations row holds this inventory's key and one
        /// location key.
        /// </summary>
        public ICollection<InventoryLocations> InventoryLocations { get; set; } = new List<InventoryLocations>();
    }
}
