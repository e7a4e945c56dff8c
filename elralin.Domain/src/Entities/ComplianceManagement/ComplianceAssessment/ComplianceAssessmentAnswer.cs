/*
 * One answer in a compliance assessment run: it joins an instance to a question and records the
 * chosen answer value and optional notes.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment
{
    public class ComplianceAssessmentAnswer : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
    {
        /// <summary>
        /// Each attribute names the navigation property that its id backs.
        /// </summary>
        [ForeignKey("ComplianceAssessmentInstance")]
        public Guid ComplianceAssessmentInstanceId { get; set; }

        [ForeignKey("ComplianceAssessmentQuestion")]
        public Guid ComplianceAssessmentQuestionId { get; set; }

        /// <summary>
        /// The column is declared as nvarchar(100), the same text column type used for the other
        /// compliance enums in these entities.
        /// </summary>
        [Column(TypeName = "nvarchar(100)")]
        public ComplianceAssessmentAnswerType Answer { get; set; }
        public string? Notes { get; set; }

        public DateTime? UpdatedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public ComplianceAssessmentInstance ComplianceAssessmentInstance { get; set; }

        public ComplianceAssessmentQuestion ComplianceAssessmentQuestion { get; set; }
    }
}
