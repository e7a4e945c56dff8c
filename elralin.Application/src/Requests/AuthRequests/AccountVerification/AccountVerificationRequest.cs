/*
 * Defines two request and validator pairs for account verification. One request carries a
 * verification token, and the other carries an email address to resend the verification message
 * to. Each request's ValidateAsync hands itself to LazyValidator with its paired validator type
 * and keeps the returned result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Extensions;
using elralin.Shared.Messages;
using System.Threading.Tasks;

namespace elralin.Application.Requests.AuthRequests.AccountVerification;

public class AccountVerificationRequest : BaseRequestWithValidation
{
    public string Token { get; set; }
    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<AccountVerificationValidator>(this);
    }
}

public class AccountVerificationValidator : AbstractValidator<AccountVerificationRequest>
{
    public AccountVerificationValidator()
    {
        // NotEmpty fails on a null, empty or whitespace-only token, and {PropertyName} resolves to
        // Token in the message.
        RuleFor(req => req.Token)
            .NotEmpty()
                .WithMessage("{PropertyName} is required")
            ;
    }
}

public class ResendAccountVerificationEmailRequest : BaseRequestWithValidation
{
    public string Email { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<ResendAccountVerificationEmailValidator>(this);
    }
}

public class ResendAccountVerificationEmailValidator : AbstractValidator<ResendAccountVerificationEmailRequest>
{
    public ResendAccountVerificationEmailValidator()
    {
        // The email must be non-empty and must also pass the shared IsValidEmailAddress extension,
        // and each step reports its own message.
        RuleFor(req => req.Email)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .IsValidEmailAddress()
            .WithMessage("Invalid {PropertyName}! Please provide a valid email address.");
    }
}
