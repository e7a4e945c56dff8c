/*
 * A single run of a compliance assessment template. It belongs to a user, may target a service
 * provider and a recipient email, and tracks its status, type and vendor status. It also records
 * who completed it and when. Answers holds the responses per template question, and Remediations
 * collects the remediation items whose LinkedAssessmentInstanceId points here.
 */
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment
{
    public class ComplianceAssessmentInstance : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// A string identifier, separate from the Guid keys below.
        /// </summary>
        public string? AssessmentId { get; set; }

        [ForeignKey("ComplianceAssessmentTemplate")]
        public Guid ComplianceAssessmentTemplateId { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public ComplianceAssessmentInstanceStatus Status { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public ComplianceAssessmentInstanceType Type { get; set; }

        /// <summary>
        /// Both this id and CompletedAt are nullable, so an instance that has not been completed
        /// can leave them null. The attribute ties this id to CompletedBy, while UserId pairs with
        /// User by naming convention.
        /// </summary>
        [ForeignKey("CompletedBy")]
        public Guid? CompletedById { get; set; }
        public DateTime? CompletedAt { get; set; }

        public Guid UserId { get; set; }

        [ForeignKey("ServiceProvider")]
        public Guid? ServiceProviderId { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public ComplianceAssessmentType? AssessmentType { get; set; }
        public string? RecipientEmail { get; set; }
        public string? AccessToken { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public VendorRiskAssessmentStatus? VendorStatus { get; set; }

        /// <summary>
        /// The last category that received an answer, or null when none is stored.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public ComplianceAssessmentCategory? LastAnsweredCategory { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public ComplianceAssessmentTemplate ComplianceAssessmentTemplate { get; set; }

        public User CompletedBy { get; set; }

        public User User { get; set; }

        public ServiceProvider ServiceProvider { get; set; }

        public ICollection<ComplianceAssessmentAnswer> Answers { get; set; }

        public ICollection<ComplianceRemediation> Remediations { get; set; }
    }
}
