/*
 * Assignment of a policy to a single user, with a review time, a status and a creator. It can also
 * reference the department or team assignment it relates to. Both links are nullable, and the code
 * sets no rule on which one, if either, is present.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyUser : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public Guid UserId { get; set; }
        public Guid PolicyId { get; set; }
        public DateTime ReviewedAt { get; set; }


        public PolicyStatus Status { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public Guid CreatedById { get; set; }


        [ForeignKey("UserId")]
        public Entities.UserAggregate.User User { get; set; }

        [ForeignKey("PolicyId")]
        public Policy Policy { get; set; }

        [ForeignKey("CreatedById")]
        public Entities.UserAggregate.User CreatedBy { get; set; }



        /// <summary>
        /// When set, this row appears in that PolicyDepartment's PolicyUsers collection; when null,
        /// the row has no department link.
        /// </summary>
        public Guid? PolicyDepartmentId { get; set; }

        [ForeignKey("PolicyDepartmentId")]
        public PolicyDepartment? PolicyDepartment { get; set; }

        public Guid? PolicyTeamId { get; set; }


        [ForeignKey("PolicyTeamId")]
        public PolicyTeam? PolicyTeam { get; set; }
    }
}
