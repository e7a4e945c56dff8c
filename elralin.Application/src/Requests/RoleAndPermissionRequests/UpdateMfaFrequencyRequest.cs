/*
 * Carries one MFA frequency value for update. ValidateAsync runs the validator below through
 * LazyValidator and assigns its result to ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class UpdateMfaFrequencyRequest : BaseRequestWithValidation
{
    public MfaFrequencyEnum MfaFrequency { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateMfaFrequencyRequestValidator>(this);
    }
}

public class UpdateMfaFrequencyRequestValidator : AbstractValidator<UpdateMfaFrequencyRequest>
{
    public UpdateMfaFrequencyRequestValidator()
    {
        // Only enum membership is enforced, so a value like (MfaFrequencyEnum)42 that matches no
        // member fails with the message below.
        RuleFor(req => req.MfaFrequency)
            .IsInEnum()
            .WithMessage("{PropertyName} must be a valid MFA frequency type (EveryLogin or OnceEvery24Hours).")
            .WithName("MFA frequency");
    }
}
