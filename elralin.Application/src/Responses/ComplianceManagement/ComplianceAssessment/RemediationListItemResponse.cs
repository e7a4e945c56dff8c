/*
 * Lists one gap that may need a remediation. It carries the question, answer and instance ids, the
 * answer and risk details as enum and display text, notes and document links, plus whether a
 * remediation already exists for it.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class RemediationListItemResponse
    {
        public Guid QuestionId { get; set; }
        public Guid AnswerId { get; set; }
        public Guid InstanceId { get; set; }
        public string Question { get; set; }
        public string Category { get; set; }
        public string HipaaReference { get; set; }
        public ComplianceAssessmentAnswerType Answer { get; set; }
        public string AnswerDisplay { get; set; }
        public RiskRatingHHS? HhsRiskRating { get; set; }
        public ComplianceRemediationRiskWeight? HhsRiskWeight { get; set; }
        public string HhsRiskWeightDisplay { get; set; }
        public string RecommendedStandard { get; set; }
        public string AnswerNotes { get; set; }
        public List<string> SupportingDocumentUrls { get; set; }
        public bool IsRemediationCreated { get; set; }
        /// <summary>
        /// Nullable; holds the remediation's id when one exists, though nothing here ties it to
        /// IsRemediationCreated.
        /// </summary>
        public Guid? RemediationId { get; set; }
    }
}
