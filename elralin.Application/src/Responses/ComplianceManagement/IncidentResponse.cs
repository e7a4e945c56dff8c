/*
 * Shapes one incident for list rows as a lighter form of IncidentDetailResponse: no category
 * display name, notes or documents, and a single UploadedFilePath instead of document lists.
 */
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Application.Responses.ComplianceManagement
{
    public class IncidentResponse
    {
        public Guid Id { get; set; }
        public string? IncidentNumber { get; set; }

        public IncidentTypeEnum IncidentType { get; set; }
        public string? IncidentTypeDisplay { get; set; }

        public string? ReportedBy { get; set; }
        public string? DateAndTimeOfIncident { get; set; }
        public string? DateAndTimeOfIncidentDate { get; set; }
        public string? DateAndTimeOfIncidentTime { get; set; }
        public string? DateOfIncident { get; set; }
        public string? TimeOfIncident { get; set; }
        public string? InvestigatorUser { get; set; }
        public string? Title { get; set; }


        /// <summary>
        /// Category is the raw IncidentCategoryEnum with no display name here, unlike IncidentType,
        /// which has IncidentTypeDisplay.
        /// </summary>
        public IncidentCategoryEnum Category { get; set; }
        public string? IncidentDetail { get; set; }
        public Guid CreatedById { get; set; }

        /// <summary>
        /// Defaults to a dash, as in IncidentDetailResponse.
        /// </summary>
        public string Notification { get; set; } = "-";

        public string? UpdatedAt { get; set; }
        public string? UpdatedAtDate { get; set; }
        public string? UpdatedAtTime { get; set; }

        public string? CreatedAt { get; set; }
        public string? CreatedAtDate { get; set; }
        public string? CreatedAtTime { get; set; }
        /// <summary>
        /// Status is a string here, while IncidentDetailResponse holds an IncidentStatusEnum plus a
        /// display name.
        /// </summary>
        public string? Status { get; set; }
        public Guid InvestigatorUserId { get; set; }
        public Guid ReportedByUserId { get; set; }
        public string? UploadedFilePath { get; set; }
    }
}
