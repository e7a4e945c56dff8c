/*
 * A named policy type recorded with both a creator and an owning user.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyType : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string? Type { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; } 

        /// <summary>
        /// Each of the two User navigations gets its own id through these attributes, which name
        /// the navigation rather than the id.
        /// </summary>
        [ForeignKey("CreatedBy")]
        public Guid CreatedById { get; set; }

        [ForeignKey("User")]
        public Guid UserId { get; set; }

        public Entities.UserAggregate.User CreatedBy { get; set; }
        public Entities.UserAggregate.User User { get; set; }
    }
}
