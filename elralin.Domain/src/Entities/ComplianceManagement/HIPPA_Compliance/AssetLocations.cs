/*
 * Join row linking one Asset to one Location, which gives assets a many-to-many tie to locations;
 * both keys are non-nullable Guids, so each row needs both ends.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class AssetLocations : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        [ForeignKey("Asset")]
        public Guid AssetId { get; set; }
        [ForeignKey("Location")]
        public Guid LocationId { get; set; }
        public DateTime? UpdatedAt { get; set; }
        
        public DateTime CreatedAt { get; set; }
        
        public Asset Asset { get; set; }
        public Location Location { get; set; }
    }
}
