/*
 * Validates login credentials that the constructor copies into get-only properties, so a
 * LogInRequest cannot change after it is built. ValidateAsync runs LogInRequestValidator through
 * LazyValidator, which checks the email format and applies the same password strength rule that
 * registration uses.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Extensions;
using elralin.Shared.Messages;
using System.Threading.Tasks;

namespace elralin.Application.Requests.AuthRequests.LoginValidator;

public class LogInRequest : BaseRequestWithValidation
{
    public LogInRequest(string email, string password)
    {
        Email = email;
        Password = password;
    }

    public string Email { get; }
    public string Password { get; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<LogInRequestValidator>(this);
    }
}

public class LogInRequestValidator : AbstractValidator<LogInRequest> 
{
    public LogInRequestValidator() 
    {
        RuleFor(req => req.Email)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .IsValidEmailAddress()
            .WithMessage("Invalid {PropertyName}! Please provide a valid email address.");

        // Each lookahead demands one lowercase letter, one uppercase letter, one digit and one
        // character outside those classes, and .{6,36} bounds the length. For example, Abc1!x
        // passes, abc12! fails because it lacks an uppercase letter, and a 37-character password
        // fails even when every class is present.
        RuleFor(req => req.Password)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .MinimumLength(6)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .Matches(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{6,36}$")
            .WithMessage("{PropertyName} must contain at least one uppercase letter,one lower case, one number, and one special character.")
            ;
    }

}
