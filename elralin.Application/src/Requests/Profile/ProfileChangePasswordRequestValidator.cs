/*
 * Validates a password change. The old password needs six or more characters, the new one must
 * pass a length check plus a character-class pattern, and the confirmation must match the new one
 * exactly.
 */
using FluentValidation;
using elralin.Shared.Messages;


namespace elralin.Application.Requests.Profile
{

    public class ProfileChangePasswordRequestValidator : AbstractValidator<ProfileChangePasswordRequest>
    {
        public ProfileChangePasswordRequestValidator()
        {
            RuleFor(req => req.OldPassword)
                .NotEmpty()
                .WithMessage("{PropertyName} is required")
                .MinimumLength(6)
                .WithMessage("{PropertyName} length must be at least {MinLength} characters.");

            // The lookaheads demand a lowercase letter, an uppercase letter, a digit and a
            // non-alphanumeric character within 6 to 36 characters. "Abcde1!" passes, while
            // "abcde1!" fails because it has no uppercase letter.
            RuleFor(req => req.NewPassword)
                .NotEmpty()
                .WithMessage("{PropertyName} is required")
                .MinimumLength(6)
                .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
                .Matches(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{6,36}$")
                .WithMessage("{PropertyName} must contain at least one uppercase letter,one lower case, one number, and one special character.")
                .WithName("new password");

            // A mismatch carries the error code PasswordMismatch, so callers can detect it without
            // parsing the message.
            RuleFor(req => req.ConfirmPassword)
                .NotEmpty()
                .WithMessage("{PropertyName} is required")
                .Equal(req => req.NewPassword)
                .WithMessage("New password and {PropertyName} doest not match.")
                .WithErrorCode("PasswordMismatch")
                .WithName("confirm password");
        }
    }
}
