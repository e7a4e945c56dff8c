/*
 * Requires both PolicyId and UserId to be set; NotEmpty on a Guid fails only for Guid.Empty.
 */
using FluentValidation;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;

/// <summary>
/// Validator for <see cref="CreateAttestationTrackingRequest"/>.
/// </summary>
public class CreateAttestationTrackingRequestValidator : AbstractValidator<CreateAttestationTrackingRequest>
{
    public CreateAttestationTrackingRequestValidator()
    {
        // WithName fills the {PropertyName} placeholder, so the error reads "policyId is
        // required."
        RuleFor(x => x.PolicyId)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .WithName("policyId");

        RuleFor(x => x.UserId)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.")
            .WithName("userId");
    }
}
