/*
 * Tracks one user's attestation of a policy: the policy and user names, type and progress text,
 * and when it was attested. It also holds the record's creation and update times, all as optional
 * strings split into date and time parts, along with ids and a deleted flag.
 */
using System;

namespace elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance
{
    public class AttestationTrackingResponse
    {
        public Guid Id { get; set; }
        public Guid PolicyId { get; set; }
        /// <summary>
        /// Names default to empty strings instead of null.
        /// </summary>
        public string PolicyName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;

        public string? Type { get; set; }
        public string? Progress { get; set; }
        public string? AttestedAt { get; set; }
        public string? AttestedAtDate { get; set; }
        public string? AttestedAtTime { get; set; }

        public string? CreatedBy { get; set; }
        public Guid UserId { get; set; }
        public Guid CreatedById { get; set; }
        public string? CreatedAt { get; set; }
        public string? CreatedAtDate { get; set; }
        public string? CreatedAtTime { get; set; }
        public string? UpdatedAt { get; set; }
        public string? UpdatedAtDate { get; set; }
        public string? UpdatedAtTime { get; set; }
        public bool IsDeleted { get; set; }
    }
}
