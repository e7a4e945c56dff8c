/*
 * Carries one compliance assessment instance with its template data, status, type, creation time
 * as formatted strings, and its list of questions.
 */
using System;
using System.Collections.Generic;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class ComplianceAssessmentDetailResponse
    {
        public Guid Id { get; set; }
        public string AssessmentId { get; set; }
        public Guid TemplateId { get; set; }
        public string TemplateName { get; set; }
        public string TemplateDescription { get; set; }
        public ComplianceAssessmentInstanceStatus Status { get; set; }
        public ComplianceAssessmentInstanceType Type { get; set; }
        public string CreatedAt { get; set; }
        public string CreatedAtDate { get; set; }
        public string CreatedAtTime { get; set; }
        /// <summary>
        /// Starts as an empty list, so an instance with no questions serializes as an empty array
        /// rather than null.
        /// </summary>
        public List<AssessmentQuestionDetailResponse> Questions { get; set; } = new List<AssessmentQuestionDetailResponse>();
    }
}
