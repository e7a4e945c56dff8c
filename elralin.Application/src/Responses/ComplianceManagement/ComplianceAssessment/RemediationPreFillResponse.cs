/*
 * Supplies starting values for a new remediation form: the instance and question it comes from, a
 * title, description, category, optional risk weight and source assessment text.
 */
using System;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class RemediationPreFillResponse
    {
        public Guid InstanceId { get; set; }
        public Guid QuestionId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public ComplianceRemediationCategory Category { get; set; }
        public ComplianceRemediationRiskWeight? HhsRiskWeight { get; set; }
        public string SourceAssessment { get; set; }
    }
}
