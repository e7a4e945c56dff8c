/*
 * Describes one user's record for an assigned training: trainee, start and attestation times,
 * status, attestation text, logo, signature, policy title and version. Every member is nullable,
 * so any part may be missing.
 */
namespace elralin.Application.Responses.UserResponses;
public class UserTrainingAssessmentRecordResponse
{
    public Guid AssignedTrainingId { get; set; }
    public string? TraineeName { get; set; }
    public string? StartedAt { get; set; }
    public string? StartedAtDate { get; set; }
    public string? StartedAtTime { get; set; }
    public string? AttestedAt { get; set; }
    public string? AttestedAtDate { get; set; }
    public string? AttestedAtTime { get; set; }
    public string? Status { get; set; }
    public string? AttestationText { get; set; }
    public string? OrganizationLogo { get; set; }
    public string? UserSignature { get; set; }
    public string? PolicyTitle { get; set; }
    public string? UserName { get; set; }
    public string? Version { get; set; }
}
