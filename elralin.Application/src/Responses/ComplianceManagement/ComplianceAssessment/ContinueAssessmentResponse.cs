/*
 * Lets a user resume an assessment: it names the instance and the last category answered, as enum
 * and display text, and lists the questions with any answers given so far.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class ContinueAssessmentResponse
    {
        public Guid InstanceId { get; set; }
        public string AssessmentId { get; set; }
        /// <summary>
        /// Nullable, so an instance with no answers yet can carry no last category.
        /// </summary>
        public ComplianceAssessmentCategory? LastAnsweredCategory { get; set; }
        public string LastAnsweredCategoryDisplay { get; set; }
        /// <summary>
        /// Initialized empty, so it serializes as an empty array when nothing is added.
        /// </summary>
        public List<CategoryQuestionAnswerResponse> QuestionsAndAnswers { get; set; } = new List<CategoryQuestionAnswerResponse>();
    }

    public class CategoryQuestionAnswerResponse
    {
        public Guid QuestionId { get; set; }
        public string Question { get; set; }
        public string Category { get; set; }
        public string HipaaReference { get; set; }
        public RiskRatingHHS? HhsRiskRating { get; set; }
        public RiskRatingHHS? CustomRiskRating { get; set; }
        public int Index { get; set; }
        public ComplianceAssessmentAnswerType? Answer { get; set; }
        public string AnswerNotes { get; set; }
        public List<string> SupportingDocumentUrls { get; set; }
    }
}
