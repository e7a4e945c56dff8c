/*
 * Identifies the user whose invitation email is resent; ValidateAsync stores the validator's
 * result in the inherited ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class ResendInvitationEmailRequest : BaseRequestWithValidation
{
    public string UserId { get; set; }
    public override async Task ValidateAsync() => ValidationResult = await LazyValidator.ValidateAsync<ResendInvitationEmailRequestValidator>(this);
}

public class ResendInvitationEmailRequestValidator : AbstractValidator<ResendInvitationEmailRequest>
{
    public ResendInvitationEmailRequestValidator()
    {
        // The id must be non-empty and must parse as a GUID other than Guid.Empty; "abc" passes
        // the first check but fails the second.
        RuleFor(req => req.UserId)
            .NotEmpty().WithMessage("{PropertyName} is required.").Must(id => Guid.TryParse(id, out var guid) && guid != Guid.Empty).WithMessage("{PropertyName} must be a valid non-empty GUID.")
            .WithName("user id");
    }
}
