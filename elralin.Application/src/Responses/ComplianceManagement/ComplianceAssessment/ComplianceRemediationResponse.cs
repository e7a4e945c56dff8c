/*
 * Describes one remediation task raised from a compliance assessment: its title, category, status
 * and risk weight, each enum given beside display text, the source assessment and question it
 * links to, who it is assigned to, and its due, completion and creation times. Each time comes as
 * text in six forms: a plain value and a display value, each split into date and time parts.
 * Evidence is given as a list of file links.
 */
using System;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class ComplianceRemediationResponse
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public ComplianceRemediationCategory Category { get; set; }
        public string CategoryDisplay { get; set; }
        public ComplianceRemediationStatus Status { get; set; }
        public string StatusDisplay { get; set; }
        public ComplianceRemediationRiskWeight? HhsRiskWeight { get; set; }
        public string HhsRiskWeightDisplay { get; set; }
        public string SourceAssessment { get; set; }
        /// <summary>
        /// Nullable links, so a remediation need not point to an assessment instance or a question.
        /// </summary>
        public Guid? LinkedAssessmentInstanceId { get; set; }
        public string LinkedAssessmentId { get; set; }
        public Guid? QuestionId { get; set; }
        /// <summary>
        /// Assignees are kept as four separate id collections for users, teams, departments and
        /// locations; none is initialized, so an unset one is null.
        /// </summary>
        public System.Collections.Generic.ICollection<Guid> UserIds { get; set; }
        public System.Collections.Generic.ICollection<Guid> TeamIds { get; set; }
        public System.Collections.Generic.ICollection<Guid> DepartmentIds { get; set; }
        public System.Collections.Generic.ICollection<Guid> LocationIds { get; set; }
        public string DueDate { get; set; }
        public string DueDateDate { get; set; }
        public string DueDateTime { get; set; }
        public string DueDateDisplay { get; set; }
        public string DueDateDisplayDate { get; set; }
        public string DueDateDisplayTime { get; set; }
        public string Notes { get; set; }
        public string DateCompleted { get; set; }
        public string DateCompletedDate { get; set; }
        public string DateCompletedTime { get; set; }
        public string DateCompletedDisplay { get; set; }
        public string DateCompletedDisplayDate { get; set; }
        public string DateCompletedDisplayTime { get; set; }
        public string CreatedAt { get; set; }
        public string CreatedAtDate { get; set; }
        public string CreatedAtTime { get; set; }
        public string CreatedAtDisplay { get; set; }
        public string CreatedAtDisplayDate { get; set; }
        public string CreatedAtDisplayTime { get; set; }
        public System.Collections.Generic.List<string> EvidenceFileUrls { get; set; }
    }
}
