/*
 * Validates a forgot-password request that carries only an email address: ValidateAsync runs
 * ForgotPasswordRequestValidator through LazyValidator and stores the outcome in ValidationResult.
 * The email must be present and must pass IsValidEmailAddress, with the same messages the other
 * email rules use.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Extensions;
using elralin.Shared.Messages;
using System.Threading.Tasks;

namespace elralin.Application.Requests.AuthRequests.ForgotPasswordValidator;

public class ForgotPasswordRequest : BaseRequestWithValidation
{
    public string Email { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<ForgotPasswordRequestValidator>(this);
    }
}

public class ForgotPasswordRequestValidator : AbstractValidator<ForgotPasswordRequest> 
{
    public ForgotPasswordRequestValidator() 
    {
        RuleFor(req => req.Email)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .IsValidEmailAddress()
            .WithMessage("Invalid {PropertyName}! Please provide a valid email address.");
    }
}
