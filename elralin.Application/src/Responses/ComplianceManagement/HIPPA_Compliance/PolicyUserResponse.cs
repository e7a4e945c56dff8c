/*
 * Describes one policy as a user sees it: its id and name, its category and category id, and the
 * user's status and attestation time as optional text split into date and time parts.
 */
using System;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class PolicyUserResponse
    {
        public Guid PolicyId { get; set; }
        public string? PolicyName { get; set; }
        public string? Category { get; set; }
        public string? Status { get; set; }
        public Guid CategoryId { get; set; }
        public string? AttestedAt { get; set; }
        public string? AttestedAtDate { get; set; }
        public string? AttestedAtTime { get; set; }
    }
}
