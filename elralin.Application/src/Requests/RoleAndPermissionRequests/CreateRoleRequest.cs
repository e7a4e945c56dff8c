/*
 * Carries the name for a new role; ValidateAsync runs the validator and keeps its result in the
 * inherited ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class CreateRoleRequest : BaseRequestWithValidation
{
    public string Name { get; set; }
    public override async Task ValidateAsync() => ValidationResult = await LazyValidator.ValidateAsync<CreateRoleRequestValidator>(this);
}

public class CreateRoleRequestValidator : AbstractValidator<CreateRoleRequest>
{
    public CreateRoleRequestValidator()
    {
        // A null, empty or whitespace name fails NotEmpty, and a one-character name such as "A"
        // fails the two-character minimum.
        RuleFor(req => req.Name).NotEmpty().WithMessage("{PropertyName} is required.").MinimumLength(2).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.").WithName("name");
    }
}
