/*
 * Named policy category with creator and user links, holding the policies that belong to it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyCategory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {

        public string? Category { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public DateTime CreatedAt { get; set; }

        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }

        [ForeignKey("User")]
        public Guid UserId { get; set; }

        public User CreatedBy { get; set; }

        public User User { get; set; }
        /// <summary>
        /// Counts whatever Policies holds in memory: with three policies loaded it returns 3, and
        /// if the collection has been set to null it returns 0 instead of throwing.
        /// </summary>
        public int PoliciesCount => Policies?.Count ?? 0;
        public ICollection<Policy> Policies { get; set; } = new List<Policy>();
    }

}
