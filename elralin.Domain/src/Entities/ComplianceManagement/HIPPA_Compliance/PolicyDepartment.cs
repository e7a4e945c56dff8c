/*
 * Assignment of a policy to a department, with a review time, a status and a creator. PolicyUsers
 * holds the user-level policy records that reference this assignment.
 */
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyDepartment : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public Guid DepartmentId { get; set; }
        public Guid PolicyId { get; set; }
        /// <summary>
        /// Not nullable, so an assignment holds DateTime.MinValue unless a review time is set.
        /// </summary>
        public DateTime ReviewedAt { get; set; }


        public PolicyStatus Status { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public Guid CreatedById { get; set; }


        /// <summary>
        /// Each navigation's attribute names its id property, so the three ids map to three
        /// separate relationships.
        /// </summary>
        [ForeignKey("DepartmentId")]
        public Department Department { get; set; }

        [ForeignKey("PolicyId")]
        public Policy Policy { get; set; }

        [ForeignKey("CreatedById")]
        public Entities.UserAggregate.User CreatedBy { get; set; }

        public ICollection<PolicyUser> PolicyUsers { get; set; }
    }
}
