/*
 * Records that a user attested to a policy at a set time, with links to that user, the policy and
 * the user who created the record.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class AttestationTracking : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// This key has no ForeignKey attribute; EF Core pairs it with the Policy navigation by the
        /// navigation-name-plus-Id convention.
        /// </summary>
        public Guid PolicyId { get; set; }
        [ForeignKey("User")]
        public Guid UserId { get; set; }
        public DateTime AttestedAt { get; set; }
        /// <summary>
        /// Here CreatedBy is the Guid key itself and the navigation is CreatedByUser, which
        /// reverses the naming used by most other entities in this area.
        /// </summary>
        [ForeignKey("CreatedByUser")]
        public Guid CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
        
        public User User { get; set; }
        public User CreatedByUser { get; set; }
        public Policy Policy { get; set; }
    }
}
