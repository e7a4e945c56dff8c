/*
 * Carries a logout timeout choice plus an optional hour and minute. ValidateAsync runs the
 * validator below on the instance through LazyValidator and stores the outcome in the inherited
 * ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.Profile;

public class ConfigureLogoutSessionRequest : BaseRequestWithValidation
{
    public LogoutTimeoutTypeEnum LogoutTimeoutType { get; set; }
    public int? LogoutTimeoutHour { get; set; }
    public int? LogoutTimeoutMinute { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<ConfigureLogoutSessionRequestValidator>(this);
    }
}

public class ConfigureLogoutSessionRequestValidator : AbstractValidator<ConfigureLogoutSessionRequest>
{
    public ConfigureLogoutSessionRequestValidator()
    {
        // IsInEnum rejects any integer cast into the enum that is not a declared member, such as
        // (LogoutTimeoutTypeEnum)99.
        RuleFor(req => req.LogoutTimeoutType)
            .IsInEnum()
            .WithMessage("{PropertyName} must be a valid timeout type (Default or Custom).")
            .WithName("Logout timeout type");

        // The trailing When gates every check in this chain, so a non-Custom type skips the hour
        // entirely. For Custom, a null hour fails only NotNull, because the range check passes
        // null, and 24 fails only the range check.
        RuleFor(req => req.LogoutTimeoutHour)
            .NotNull()
            .WithMessage("{PropertyName} is required when Logout Timeout Type is Custom.")
            .InclusiveBetween(0, 23)
            .WithMessage("{PropertyName} must be between 0 and 23.")
            .WithName("Logout timeout hour")
            .When(req => req.LogoutTimeoutType == LogoutTimeoutTypeEnum.Custom);

        // The minute follows the same gating. With Custom, a minute of 0 passes and 60 fails the 0
        // to 59 range.
        RuleFor(req => req.LogoutTimeoutMinute)
            .NotNull()
            .WithMessage("{PropertyName} is required when Logout Timeout Type is Custom.")
            .InclusiveBetween(0, 59)
            .WithMessage("{PropertyName} must be between 0 and 59.")
            .WithName("Logout timeout minute")
            .When(req => req.LogoutTimeoutType == LogoutTimeoutTypeEnum.Custom);
    }
}
