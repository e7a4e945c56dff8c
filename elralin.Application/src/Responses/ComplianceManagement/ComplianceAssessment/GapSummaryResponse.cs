/*
 * Describes one gap found in an assessment: the question and answer ids, the question with its
 * category and reference, the answer as enum and display text, the risk rating, a recommended
 * standard, notes and document links.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class GapSummaryResponse
    {
        public Guid QuestionId { get; set; }
        public Guid AnswerId { get; set; }
        public string Question { get; set; }
        public string Category { get; set; }
        public string HipaaReference { get; set; }
        public ComplianceAssessmentAnswerType Answer { get; set; }
        public string AnswerDisplay { get; set; }
        public RiskRatingHHS? HhsRiskRating { get; set; }
        public string RecommendedStandard { get; set; }
        public string AnswerNotes { get; set; }
        public List<string> SupportingDocumentUrls { get; set; }
    }
}
