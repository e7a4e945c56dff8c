/*
 * Assignment of a policy to a team, shaped like the department assignment: review time, status,
 * creator, and the user-level policy records that reference it.
 */
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyTeam : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public Guid TeamId { get; set; }
        public Guid PolicyId { get; set; }
        /// <summary>
        /// Not nullable, so an assignment holds DateTime.MinValue unless a review time is set.
        /// </summary>
        public DateTime ReviewedAt { get; set; }


        public PolicyStatus Status { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public Guid CreatedById { get; set; }


        [ForeignKey("TeamId")]
        public Team Team { get; set; }

        [ForeignKey("PolicyId")]
        public Policy Policy { get; set; }

        [ForeignKey("CreatedById")]
        public Entities.UserAggregate.User CreatedBy { get; set; }

        /// <summary>
        /// Filled from PolicyUser rows whose PolicyTeamId points to this assignment.
        /// </summary>
        public ICollection<PolicyUser> PolicyUsers { get; set; }
    }
}
