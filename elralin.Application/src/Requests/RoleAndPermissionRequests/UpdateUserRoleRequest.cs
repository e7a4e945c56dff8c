/*
 * Carries a list of user Guids and one role Guid. ValidateAsync runs the validator below and
 * stores the result in ValidationResult.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests
{
    public class UpdateUserRoleRequest : BaseRequestWithValidation
    {
        public List<Guid> UserIdList { get; set; }
        public Guid RoleId { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<UpdateUserRoleRequestValidator>(this);
        }
    }

    public class UpdateUserRoleRequestValidator : AbstractValidator<UpdateUserRoleRequest>
    {
        public UpdateUserRoleRequestValidator()
        {
            // For a Guid, NotEmpty fails on Guid.Empty, which is the property's default value.
            RuleFor(req => req.RoleId)
               .NotEmpty().WithMessage("{PropertyName} is required.");

            // This fails for a null or empty list. The entries themselves are not checked, so a
            // list holding Guid.Empty passes.
            RuleFor(req => req.UserIdList)
               .NotEmpty().WithMessage("{PropertyName} is required.")
               .WithName("User id List");
        }
    }
}
