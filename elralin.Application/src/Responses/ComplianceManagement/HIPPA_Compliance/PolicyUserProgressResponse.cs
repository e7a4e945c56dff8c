/*
 * Shows one user's progress on a policy: name, email, status and attestation time, all as optional
 * text with the time split into date and time parts.
 */
namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyUserProgressResponse
    {
        public string? UserName { get; set; }
        public string? Email { get; set; }
        public string? AttestedAt { get; set; }
        public string? AttestedAtDate { get; set; }
        public string? AttestedAtTime { get; set; }
        public string? Status { get; set; }
    }
}
