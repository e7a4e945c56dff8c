/*
 * Carries a role Guid and a new name. ValidateAsync runs the validator below, which checks only
 * the name, and stores the result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests
{
    public class UpdateRoleRequest : BaseRequestWithValidation
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<UpdateRoleRequestValidator>(this);
        }
    }

    public class UpdateRoleRequestValidator : AbstractValidator<UpdateRoleRequest>
    {
        public UpdateRoleRequestValidator()
        {
            // Both checks run. An empty string fails NotEmpty and MinimumLength, while a single
            // character such as "A" fails only the length check.
            RuleFor(req => req.Name)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .MinimumLength(2)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("name");
        }
    }
}
