/*
 * Carries one assessment question with its category, reference, standard and custom risk ratings,
 * position, and the user's answer, notes and supporting document links.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class AssessmentQuestionDetailResponse
    {
        public Guid Id { get; set; }
        public string Question { get; set; }
        public string Category { get; set; }
        public string HipaaReference { get; set; }
        public RiskRatingHHS? HhsRiskRating { get; set; }
        public RiskRatingHHS? CustomRiskRating { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// Nullable, so an unanswered question can carry no answer.
        /// </summary>
        public ComplianceAssessmentAnswerType? Answer { get; set; }
        public string AnswerNotes { get; set; }
        public List<string> SupportingDocumentUrls { get; set; }
    }
}
