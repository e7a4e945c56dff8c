/*
 * A reusable compliance assessment definition owned by a user. It holds a name, description,
 * status, version and estimated minutes, along with its questions and the instances started from
 * it.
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
    public class ComplianceAssessmentTemplate : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string? Name { get; set; }
        public string? Description { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public ComplianceAssessmentTemplateStatus Status { get; set; }
        public string? Version { get; set; }
        /// <summary>
        /// Nullable, so a template may have no time estimate.
        /// </summary>
        public int? EstimatedMinutes { get; set; }

        /// <summary>
        /// The attribute ties UserId to the User navigation below.
        /// </summary>
        [ForeignKey("User")]
        public Guid UserId { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; } 

        public User User { get; set; }
        public ICollection<ComplianceAssessmentQuestion> Questions { get; set; }
        /// <summary>
        /// Not initialized, so both collections are null unless they are assigned or loaded.
        /// </summary>
        public ICollection<ComplianceAssessmentInstance> Instances { get; set; }
    }
}
