/*
 * Groups a template's questions by category. The top level names the template, each group holds
 * one category name and its questions, and each question carries its reference, risk ratings and
 * index.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    /// <summary>
    /// Response DTO for template questions grouped by category
    /// </summary>
    public class TemplateQuestionsResponse
    {
        public Guid TemplateId { get; set; }
        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        /// <summary>
        /// Starts empty, so a template with no categories serializes as an empty array.
        /// </summary>
        public List<CategoryQuestionsGroup> Categories { get; set; } = new List<CategoryQuestionsGroup>();
    }

    /// <summary>
    /// Category group with its questions
    /// </summary>
    public class CategoryQuestionsGroup
    {
        public string Category { get; set; }
        public List<TemplateQuestionResponse> Questions { get; set; } = new List<TemplateQuestionResponse>();
    }

    /// <summary>
    /// Individual question details
    /// </summary>
    public class TemplateQuestionResponse
    {
        public Guid Id { get; set; }
        public string Question { get; set; }
        /// <summary>
        /// Each question also repeats its category, which nothing here checks against the group's
        /// Category.
        /// </summary>
        public string Category { get; set; }
        public string HipaaReference { get; set; }
        public RiskRatingHHS? HhsRiskRating { get; set; }
        public RiskRatingHHS? CustomRiskRating { get; set; }
        public int Index { get; set; }
    }
}
