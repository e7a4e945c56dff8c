/*
 * Carries an inactivity timeout as a type plus an optional hour and minute, under the same rules
 * as ConfigureLogoutSessionRequest. ValidateAsync applies the validator below and stores the
 * outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class UpdateInactivityTimeRequest : BaseRequestWithValidation
{
    public LogoutTimeoutTypeEnum LogoutTimeoutType { get; set; }
    public int? LogoutTimeoutHour { get; set; }
    public int? LogoutTimeoutMinute { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateInactivityTimeRequestValidator>(this);
    }
}

public class UpdateInactivityTimeRequestValidator : AbstractValidator<UpdateInactivityTimeRequest>
{
    public UpdateInactivityTimeRequestValidator()
    {
        // Values outside the declared enum members fail here, whatever the hour and minute hold.
        RuleFor(req => req.LogoutTimeoutType)
            .IsInEnum()
            .WithMessage("{PropertyName} must be a valid timeout type (Default or Custom).")
            .WithName("Logout timeout type");

        // When covers both NotNull and InclusiveBetween, so the hour is only checked for Custom.
        // There a null hour yields just the required message, and 23 is the highest value
        // accepted.
        RuleFor(req => req.LogoutTimeoutHour)
            .NotNull()
            .WithMessage("{PropertyName} is required when Logout Timeout Type is Custom.")
            .InclusiveBetween(0, 23)
            .WithMessage("{PropertyName} must be between 0 and 23.")
            .WithName("Logout timeout hour")
            .When(req => req.LogoutTimeoutType == LogoutTimeoutTypeEnum.Custom);

        // Same gating for the minute. With Custom, an hour of 0 and a minute of 0 both pass, while
        // a minute of 60 fails.
        RuleFor(req => req.LogoutTimeoutMinute)
            .NotNull()
            .WithMessage("{PropertyName} is required when Logout Timeout Type is Custom.")
            .InclusiveBetween(0, 59)
            .WithMessage("{PropertyName} must be between 0 and 59.")
            .WithName("Logout timeout minute")
            .When(req => req.LogoutTimeoutType == LogoutTimeoutTypeEnum.Custom);
    }
}
