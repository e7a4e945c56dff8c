/*
 * Wraps a refresh token that is set once through the constructor. ValidateAsync runs
 * RefreshTokenRequestValidator through LazyValidator, and its single rule rejects a null, empty or
 * whitespace-only token.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;
using System.Threading.Tasks;

namespace elralin.Application.Requests.AuthRequests.RefreshTokenValidator;

public class RefreshTokenRequest : BaseRequestWithValidation
{
    public RefreshTokenRequest(string token)
    {
        Token = token;
    }

    public string Token { get; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<RefreshTokenRequestValidator>(this);
    }
}

public class RefreshTokenRequestValidator : AbstractValidator<RefreshTokenRequest>
{
    public RefreshTokenRequestValidator()
    {
        // No WithMessage is given, so a failure carries FluentValidation's default not-empty
        // message.
        RuleFor(req => req.Token).NotEmpty();
    }
}
