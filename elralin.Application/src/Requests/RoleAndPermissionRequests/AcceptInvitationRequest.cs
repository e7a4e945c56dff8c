/*
 * Carries an invitation token and a new password with its confirmation; ValidateAsync runs the
 * validator below and stores its outcome in the inherited ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class AcceptInvitationRequest : BaseRequestWithValidation
{
    public string Token { get; set; }
    public string NewPassword { get; set; }
    public string ConfirmPassword { get; set; }
    public override async Task ValidateAsync() => ValidationResult = await LazyValidator.ValidateAsync<AcceptInvitationRequestValidator>(this);
}

public class AcceptInvitationRequestValidator : AbstractValidator<AcceptInvitationRequest>
{
    public AcceptInvitationRequestValidator()
    {
        RuleFor(req => req.Token).NotEmpty().WithName("verification token");
        // The pattern needs a lowercase letter, an uppercase letter, a digit and a character that
        // is neither digit nor ASCII letter, at 6 to 36 characters: "Abc1!x" passes, "abc1!x"
        // fails.
        RuleFor(req => req.NewPassword)
            .NotEmpty().WithMessage("{PropertyName} is required")
            .MinimumLength(6).WithMessage("{PropertyName} length must be at least {MinLength} characters.")
             .Matches(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{6,36}$")
             .WithMessage("{PropertyName} must contain at least one uppercase letter,one lower case, one number, and one special character.")
             .WithName("new password");
        // The PasswordMismatch code lets callers single out a confirmation that differs from
        // NewPassword.
        RuleFor(req => req.ConfirmPassword)
            .NotEmpty().WithMessage("{PropertyName} is required")
            .Equal(req => req.NewPassword).WithMessage("New password and {PropertyName} doest not match.").WithErrorCode("PasswordMismatch")
            .WithName("confirm password");
    }
}
