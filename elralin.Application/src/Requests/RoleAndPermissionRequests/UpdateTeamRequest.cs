/*
 * Carries a team id, a new team name and a collection of user entries, each wrapping one user id
 * string. ValidateAsync runs the validator below and stores the result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests
{
    public class UpdateTeamRequest : BaseRequestWithValidation
    {
        public string TeamId { get; set; }
        public string Name { get; set; }
        public ICollection<UpdateTeamUserRequest> Users { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<UpdateTeamRequestValidator>(this);
        }
    }

    public class UpdateTeamRequestValidator : AbstractValidator<UpdateTeamRequest>
    {
        public UpdateTeamRequestValidator()
        {
            // NotEmpty also fails on whitespace-only names, so "  " is rejected even though its
            // length is 2. {MinLength} renders as 2 in the length message.
            RuleFor(req => req.Name)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .MinimumLength(2)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("team name");
        }
    }

    public class UpdateTeamUserRequest
    {
        public string UserId { get; set; }
    }
}
