/*
 * Holds one organization's incident settings: whether users can view submitted incidents, whether
 * compliance officer review is required, and required fields kept as JSON text.
 */
namespace elralin.Application.Responses.ComplianceManagement
{
    public class IncidentConfigurationResponse
    {
        public Guid Id { get; set; }
        public Guid OrganizationId { get; set; }
        public bool UsersCanViewSubmittedIncidents { get; set; }
        public string? RequiredFieldsJson { get; set; }
        public bool RequireComplianceOfficerReview { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }
    }
}
