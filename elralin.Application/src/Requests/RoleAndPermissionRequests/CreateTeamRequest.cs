/*
 * Carries a team name plus the users to add, each given by a user id string; ValidateAsync stores
 * the validator's result in the inherited ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;
using System.Collections.Generic;

namespace elralin.Application.Requests.RoleAndPermissionRequests;

public class CreateTeamRequest : BaseRequestWithValidation
{
    public string Name { get; set; }
    public ICollection<CreateTeamUserRequest> Users { get; set; }
    public override async Task ValidateAsync() => ValidationResult = await LazyValidator.ValidateAsync<CreateTeamRequestValidator>(this);
}

public class CreateTeamRequestValidator : AbstractValidator<CreateTeamRequest>
{
    public CreateTeamRequestValidator()
    {
        // Only the name is checked, so the Users collection and its ids pass through without any
        // rule.
        RuleFor(req => req.Name).NotEmpty().WithMessage("{PropertyName} is required.").MinimumLength(2).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.").WithName("team name");
    }
}

public class CreateTeamUserRequest
{
    public string UserId
    {
        get;
        set;
    }
}
