/*
 * Shapes a finished compliance assessment report: header data about the instance, who completed it
 * and when, then a summary of answer counts and percentages and a count of gaps by risk level. The
 * nested summary and breakdown objects are plain holders; nothing in them computes percentages or
 * checks that the counts add up.
 */
using System;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class AssessmentReportResponse
    {
        public Guid Id { get; set; }
        public string AssessmentId { get; set; }
        public string OrganizationName { get; set; }
        public string TemplateName { get; set; }
        public string TemplateVersion { get; set; }
        /// <summary>
        /// NullValueHandling.Include makes Newtonsoft.Json write this property as null even when
        /// the serializer is set to drop nulls, so clients still see the key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Include)]
        public Guid? CompletedById { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null when no completer is set.
        /// </summary>
        public string CompletedByName { get; set; } = "";
        public DateTime? CompletedAt { get; set; }
        public string CompletedAtDisplay { get; set; }
        public string CompletedAtDisplayDate { get; set; }
        public string CompletedAtDisplayTime { get; set; }
        public ComplianceAssessmentInstanceType Type { get; set; }
        public string TypeDisplay { get; set; }
        public int TotalGapsIdentified { get; set; }
        public SummaryMetricsResponse SummaryMetrics { get; set; }
        public GapRiskBreakdownResponse GapRiskBreakdown { get; set; }
    }

    public class SummaryMetricsResponse
    {
        public int TotalQuestions { get; set; }
        public int CorrectAnswers { get; set; }
        public int WrongAnswers { get; set; }
        public int IDontKnowAnswers { get; set; }
        public int NotApplicableAnswers { get; set; }
        public decimal YesPercentage { get; set; }
        public decimal NoPercentage { get; set; }
        public decimal IDontKnowPercentage { get; set; }
        public decimal NotApplicablePercentage { get; set; }
    }

    public class GapRiskBreakdownResponse
    {
        public int HighRiskGaps { get; set; }
        public int MediumRiskGaps { get; set; }
        public int LowRiskGaps { get; set; }
    }
}
