/*
 * Describes one compliance assessment instance in a list, with status and type given both as enum
 * values and as display text. Creation and completion times come as strings in several forms: a
 * plain value and a display value, each also split into date and time parts.
 */
using System;
using Newtonsoft.Json;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement.ComplianceAssessment
{
    public class ComplianceAssessmentInstanceResponse
    {
        public Guid Id { get; set; }
        public string AssessmentId { get; set; }
        public Guid TemplateId { get; set; }
        public string TemplateName { get; set; }
        public ComplianceAssessmentInstanceStatus Status { get; set; }
        public string StatusDisplay { get; set; }
        public ComplianceAssessmentInstanceType Type { get; set; }
        public string TypeDisplay { get; set; }
        public string CreatedAt { get; set; }
        public string CreatedAtDate { get; set; }
        public string CreatedAtTime { get; set; }
        public string CreatedAtDisplay { get; set; }
        public string CreatedAtDisplayDate { get; set; }
        public string CreatedAtDisplayTime { get; set; }
        /// <summary>
        /// Forces Newtonsoft.Json to emit this key as null when no one has completed the instance,
        /// even under settings that ignore nulls.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public Guid? CompletedById { get; set; }
        public string CompletedByName { get; set; } = "";
        public string CompletedAt { get; set; }
        public string CompletedAtDate { get; set; }
        public string CompletedAtTime { get; set; }
        public string CompletedAtDisplay { get; set; }
        public string CompletedAtDisplayDate { get; set; }
        public string CompletedAtDisplayTime { get; set; }
    }
}
