using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement
{
    /// <summary>
    /// Breach determination for an incident. Id is nullable so an unsaved or not-yet-made
    /// determination can still be returned with default factor objects.
    /// </summary>
    public class DeterminationResponse
    {
        public Guid? Id { get; set; }
        public Guid IncidentId { get; set; }
        public Guid AssessorId { get; set; }
        public string AssessorName { get; set; } = string.Empty;
        public BreachAssessmentResultEnum Result { get; set; }
        /// <summary>
        /// Display name of the result (e.g., "Breach Confirmed", "No Breach")
        /// </summary>
        public string ResultDisplayName { get; set; } = string.Empty;
        /// <summary>
        /// DeterminedAtFormatted is the display form of this value; any change here must be
        /// reflected there.
        /// </summary>
        public DateTime DeterminedAt { get; set; }
        /// <summary>
        /// Formatted date and time (e.g., "18th October 2025 at 4:00:00 AM")
        /// </summary>
        public string DeterminedAtFormatted { get; set; } = string.Empty;
        public string? Narrative { get; set; }
        public string? Justification { get; set; }
        /// <summary>
        /// Mitigation details Provide a summary below or attach supporting documents.
        /// </summary>
        public string? MitigationSummary { get; set; }
        public string? FinalReasoning { get; set; }

        // Factor responses
        public Factor1Response Factor1 { get; set; } = new();
        /// <summary>
        /// Factor objects are never null by default, so an absent answer shows up as null fields
        /// inside them rather than a null factor.
        /// </summary>
        public Factor2Response Factor2 { get; set; } = new();
        public Factor3Response Factor3 { get; set; } = new();
        public Factor4Response Factor4 { get; set; } = new();

        /// <summary>
        /// Discovery Date: The date that the incident with regulatory implications was initially discovered.
        /// </summary>
        public DateTime? DiscoveryDate { get; set; }

        /// <summary>
        /// Display label for the incident report
        /// </summary>
        public string? DiscoveryDateFormatted { get; set; }

        /// <summary>
        /// Breach Size Classification per HHS/OCR (500+ or <500 affected individuals)
        /// </summary>
        public BreachSizeClassificationEnum? BreachSizeClassification { get; set; }

        /// <summary>
        /// Display name of the breach size classification (e.g., "500+ Affected Individuals", "<500 Affected Individuals")
        /// </summary>
        public string? BreachSizeDisplayName { get; set; }
    }
}
