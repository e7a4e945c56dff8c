/*
 * Validates a password reset made with a token, a new password and its confirmation. ValidateAsync
 * runs ResetPasswordRequestValidator through LazyValidator. The token must be present, the new
 * password must meet the strength rule, and the confirmation must equal the new password.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;
using System;
using System.Threading.Tasks;

namespace elralin.Application.Requests.AuthRequests.ResetPasswordValidator;

public class ResetPasswordRequest : BaseRequestWithValidation
{
    public string Token { get; set; }
    public string NewPassword { get; set; }
    public string ConfirmPassword { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<ResetPasswordRequestValidator>(this);
    }
}

public class ResetPasswordRequestValidator : AbstractValidator<ResetPasswordRequest>
{
    public ResetPasswordRequestValidator() 
    {
        // Only the presence of the token is checked here; this validator does not decide whether
        // the token is genuine.
        RuleFor(req => req.Token)
            .NotEmpty()
            .WithMessage("{PropertyName} is required.");
        
        // As at registration, the new password needs 6 to 36 characters with a lowercase letter,
        // an uppercase letter, a digit and a character outside those sets.
        RuleFor(req => req.NewPassword)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .MinimumLength(6)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .Matches(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{6,36}$")
            .WithMessage("{PropertyName} must contain at least one uppercase letter,one lower case, one number, and one special character.")
            .WithName("new password");

        // Equal compares against NewPassword and tags a mismatch with the error code
        // PasswordMismatch, as registration does. Under the default cascade, an empty confirmation
        // reports both the required message and the mismatch message unless NewPassword holds the
        // same value.
        RuleFor(req => req.ConfirmPassword)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .Equal(req => req.NewPassword)
            .WithMessage("New password and {PropertyName} doest not match.")
            .WithErrorCode("PasswordMismatch")
            .WithName("confirm password");

    }
}
