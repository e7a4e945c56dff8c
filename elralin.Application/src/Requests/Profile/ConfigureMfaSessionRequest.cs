/*
 * Carries a single MFA frequency choice. ValidateAsync runs the validator below on the request
 * through LazyValidator and keeps the result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.Profile;

public class ConfigureMfaSessionRequest : BaseRequestWithValidation
{
    public MfaFrequencyEnum MfaFrequency { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<ConfigureMfaSessionRequestValidator>(this);
    }
}

public class ConfigureMfaSessionRequestValidator : AbstractValidator<ConfigureMfaSessionRequest>
{
    public ConfigureMfaSessionRequestValidator()
    {
        // Only membership in the enum is checked, so any undeclared integer cast to
        // MfaFrequencyEnum fails.
        RuleFor(req => req.MfaFrequency)
            .IsInEnum()
            .WithMessage("{PropertyName} must be a valid MFA frequency type (EveryLogin or OnceEvery24Hours).")
            .WithName("MFA frequency");
    }
}
