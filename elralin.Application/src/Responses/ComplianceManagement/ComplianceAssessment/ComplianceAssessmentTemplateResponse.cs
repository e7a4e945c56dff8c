/*
 * Describes one compliance assessment template for listing, with its status as raw and display
 * text, an optional time estimate, a question count, and its creation time as formatted strings.
 */
using System;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    /// <summary>
    /// Response DTO for Compliance Assessment Template
    /// </summary>
    public class ComplianceAssessmentTemplateResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string StatusDisplay { get; set; }
        /// <summary>
        /// Nullable, so a template may have no estimate.
        /// </summary>
        public int? EstimatedMinutes { get; set; }
        public int QuestionCount { get; set; }
        public string CreatedAt { get; set; }
        public string CreatedAtDate { get; set; }
        public string CreatedAtTime { get; set; }
    }
}
