/*
 * A remediation task with a category, a status, an optional risk weight, a due date and a
 * completion date. It can point back to an assessment instance and a question, and both links are
 * optional. It is assigned to users, teams, departments and locations through four join
 * collections. SourceAssessment is free text kept alongside the optional instance link.
 */
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment
{
    public class ComplianceRemediation : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string? Title { get; set; }
        public string? Description { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public ComplianceRemediationCategory Category { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public ComplianceRemediationStatus Status { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public ComplianceRemediationRiskWeight? HhsRiskWeight { get; set; }
        public string? SourceAssessment { get; set; }

        /// <summary>
        /// Optional, so a remediation can exist without an assessment run; the matching collection
        /// on the instance is its Remediations.
        /// </summary>
        [ForeignKey("LinkedAssessmentInstance")]
        public Guid? LinkedAssessmentInstanceId { get; set; }

        /// <summary>
        /// The attribute ties QuestionId to the ComplianceAssessmentQuestion navigation, because
        /// the id's name does not match it. The question has no remediation collection, so this
        /// link is one-way.
        /// </summary>
        [ForeignKey("ComplianceAssessmentQuestion")]
        public Guid? QuestionId { get; set; }
        public DateTime? DueDate { get; set; }
        public string? Notes { get; set; }
        public DateTime? DateCompleted { get; set; }
        public Guid UserId { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; } 

        public ComplianceAssessmentInstance LinkedAssessmentInstance { get; set; }
        public ComplianceAssessmentQuestion ComplianceAssessmentQuestion { get; set; }
        public User User { get; set; }
        public ICollection<UserRemediation> UserRemediations { get; set; }
        public ICollection<TeamRemediation> TeamRemediations { get; set; }
        public ICollection<DepartmentRemediation> DepartmentRemediations { get; set; }
        public ICollection<LocationRemediation> LocationRemediations { get; set; }
    }
}
