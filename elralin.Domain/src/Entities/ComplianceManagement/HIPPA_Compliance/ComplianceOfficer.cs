/*
 * Assigns a user to a compliance role with an officer type, linking the User and ComplianceRole
 * entities through required Guid keys.
 */
using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class ComplianceOfficer : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// The key name does not match the navigation name, so this attribute is what ties
        /// ComplianceUserId to User.
        /// </summary>
        [ForeignKey("User")]
        public Guid ComplianceUserId { get; set; }
        [ForeignKey("ComplianceRole")]
        public Guid ComplianceRoleId { get; set; }
        /// <summary>
        /// This is the only enum property in these files with a fixed column type, nvarchar(100).
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public ComplianceOfficerTypeEnum OfficerType { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }
        
        public User User { get; set; }
        public ComplianceRole ComplianceRole { get; set; }
    }
}
