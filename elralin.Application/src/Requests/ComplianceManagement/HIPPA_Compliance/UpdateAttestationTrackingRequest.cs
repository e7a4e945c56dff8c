/*
 * Carries the IDs and time of a user's attestation of a policy, and validates that all three IDs
 * are set.
 */
using FluentValidation;
using FluentValidation.Results;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
public class UpdateAttestationTrackingRequest : BaseRequestWithValidation
{
    public Guid Id { get; set; }
    public Guid PolicyId { get; set; }
    public Guid UserId { get; set; }
    /// <summary>
    /// No rule checks AttestedAt, so an omitted value stays DateTime.MinValue.
    /// </summary>
    public DateTime AttestedAt { get; set; }
    public override async Task ValidateAsync()
    {
        ValidationResult = await new UpdateAttestationTrackingRequestValidator().ValidateAsync(this);
    }
}
public class UpdateAttestationTrackingRequestValidator : AbstractValidator<UpdateAttestationTrackingRequest>
{
    public UpdateAttestationTrackingRequestValidator()
    {
        // WithName gives a lowercase label, so Guid.Empty here produces "id is required."
        RuleFor(x => x.Id)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .WithName("id");

        RuleFor(x => x.PolicyId)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .WithName("policyId");

        RuleFor(x => x.UserId)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .WithName("userId");
    }
}
