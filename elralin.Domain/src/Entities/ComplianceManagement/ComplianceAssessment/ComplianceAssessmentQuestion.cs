/*
 * A question inside a compliance assessment template, with its category, applicability, reference
 * text, HHS and custom risk ratings, and recommended standard. Index gives its place in the
 * template, and Answers gathers responses to it across instances.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment
{
    public class ComplianceAssessmentQuestion : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        public string? Question { get; set; }
        public string? Category { get; set; }
        public string? AppliesTo { get; set; }
        // Guidance/regulatory reference attached to the question, e.g. "NIST CSF (GV.OC-03)".
        public string? HipaaReference { get; set; }

        [Column(TypeName = "nvarchar(100)")]
        public RiskRatingHHS? HhsRiskRating { get; set; }
        /// <summary>
        /// A second rating of the same enum type as HhsRiskRating, so both can be kept side by
        /// side; either one may be null.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public RiskRatingHHS? CustomRiskRating { get; set; }
        public string? RecommendedStandard { get; set; }
        /// <summary>
        /// A plain int with no uniqueness enforced here; sorting questions by it gives their
        /// sequence in the template.
        /// </summary>
        public int Index { get; set; }

        [ForeignKey("ComplianceAssessmentTemplate")]
        public Guid ComplianceAssessmentTemplateId { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public ComplianceAssessmentTemplate ComplianceAssessmentTemplate { get; set; }
        public ICollection<ComplianceAssessmentAnswer> Answers { get; set; }
    }
}
