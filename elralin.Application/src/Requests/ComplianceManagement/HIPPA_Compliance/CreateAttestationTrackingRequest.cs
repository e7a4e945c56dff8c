/*
 * Carries the policy, user and attestation time for one attestation record, and validates itself
 * by storing the validator's outcome in the inherited ValidationResult.
 */
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

/// <summary>
/// Request DTO for creating an attestation tracking record.
/// </summary>
public class CreateAttestationTrackingRequest : BaseRequestWithValidation
{
    public Guid PolicyId { get; set; }
    public Guid UserId { get; set; }
    public DateTime AttestedAt { get; set; }

    public override async Task ValidateAsync()
    {
        // A fresh validator is built on each call, and ValidationResult is replaced rather than
        // merged, so only the latest run counts.
        var validator = new CreateAttestationTrackingRequestValidator();
        ValidationResult = await validator.ValidateAsync(this);
    }
}
