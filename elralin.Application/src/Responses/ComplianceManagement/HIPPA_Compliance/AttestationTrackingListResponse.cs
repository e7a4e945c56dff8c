/*
 * One row of attestation tracking per policy, all text apart from PolicyId; the creation moment is
 * given whole and also split into separate date and time strings.
 */
namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class AttestationTrackingListResponse
    {
        public Guid PolicyId { get; set; }
        public string? PolicyName { get; set; }
        public string? PolicyCategory { get; set; }
        public string? Progress { get; set; }
        public string? CreatedByName { get; set; }
        public string? CreatedAt { get; set; }
        public string? CreatedAtDate { get; set; }
        public string? CreatedAtTime { get; set; }
        public string? Type { get; set; }
    }
}
