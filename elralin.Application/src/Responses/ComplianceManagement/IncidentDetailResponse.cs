/*
 * Carries the full view of one incident: type and category as enums with display names, the
 * reporter and investigators, incident and audit times as preformatted strings, discovery and
 * response narrative, whether the viewer is a compliance officer, and attached documents and
 * investigation notes. DocumentFileResponse describes one file by URL, name and extension.
 * InvestigationNoteResponse pairs a note with its author, time and files.
 */
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement
{
    public class IncidentDetailResponse
    {
        public Guid Id { get; set; }
        public string? IncidentNumber { get; set; }

        public IncidentTypeEnum IncidentType { get; set; }
        public string? IncidentTypeDisplayName { get; set; }

        public IncidentCategoryEnum Category { get; set; }
        public string? CategoryDisplayName { get; set; }

        public string? ReportedBy { get; set; }
        public Guid ReportedByUserId { get; set; }

        /// <summary>
        /// Times are strings, not DateTime values. Each has a combined form plus separate date and
        /// time parts, so no formatting happens in this type.
        /// </summary>
        public string? DateAndTimeOfIncident { get; set; }
        public string? DateAndTimeOfIncidentDate { get; set; }
        public string? DateAndTimeOfIncidentTime { get; set; }
        public string? DateOfIncident { get; set; }
        public string? TimeOfIncident { get; set; }

        public string? InvestigatorUser { get; set; }
        /// <summary>
        /// InvestigatorUserId is a non-nullable Guid, so a missing investigator shows as
        /// Guid.Empty, while the secondary investigator id is nullable.
        /// </summary>
        public Guid InvestigatorUserId { get; set; }

        // Secondary investigator may be optional
        public Guid? SecondaryInvestigatorUserId { get; set; }
        public string? SecondaryInvestigatorUser { get; set; }
        public string? Title { get; set; }
        public string? IncidentDetail { get; set; }
        /// <summary>
        /// Notification defaults to a dash rather than null or empty.
        /// </summary>
        public string Notification { get; set; } = "-";

        public IncidentStatusEnum Status { get; set; }
        public string? StatusDisplayName { get; set; }

        public string? CreatedAt { get; set; }
        public string? CreatedAtDate { get; set; }
        public string? CreatedAtTime { get; set; }

        public string? UpdatedAt { get; set; }
        public string? UpdatedAtDate { get; set; }
        public string? UpdatedAtTime { get; set; }

        public Guid CreatedById { get; set; }

        public string? WhenDiscovered { get; set; }
        public string? WhenInformedSuperior { get; set; }
        public string? ImmediateActionsTaken { get; set; }
        public string? PreventionSuggestions { get; set; }

        public bool IsCurrentUserComplianceOfficer { get; set; }

        /// <summary>
        /// Supporting documents carry a name and extension with each URL, while investigation files
        /// are bare URL strings; all three lists start empty.
        /// </summary>
        public List<DocumentFileResponse> SupportiveDocumentUrls { get; set; } = new();
        public List<string> InvestigationFileUrls { get; set; } = new();
        public List<InvestigationNoteResponse> InvestigationNotes { get; set; } = new();
    }

    public class DocumentFileResponse
    {
        public string? Url { get; set; }
        public string? FileName { get; set; }
        public string? ExtensionType { get; set; }
    }

    public class InvestigationNoteResponse
    {
        public Guid Id { get; set; }
        public string? Note { get; set; }
        public string? CreatedBy { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedAt { get; set; }
        public string? CreatedAtDate { get; set; }
        public string? CreatedAtTime { get; set; }

        public List<DocumentFileResponse> FileUrls { get; set; } = new();
    }

}
