/*
 * Carries the user ids, role id and officer type for assigning compliance officers; ValidateAsync
 * runs a new validator and stores the outcome in ValidationResult.
 */
using FluentValidation;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance
{
    public class CreateComplianceOfficerRequest : BaseRequestWithValidation
    {
        public List<Guid> UserIdList { get; set; }
        public Guid RoleId { get; set; }
        /// <summary>
        /// No rule checks OfficerType.
        /// </summary>
        public OfficerRoleEnum OfficerType { get; set; }

        public override async Task ValidateAsync()
        {
            var validator = new CreateComplianceOfficerRequestValidator();
            var val = await validator.ValidateAsync(this);

            ValidationResult = val;
        }
    }

    public class CreateComplianceOfficerRequestValidator : AbstractValidator<CreateComplianceOfficerRequest>
    {
        public CreateComplianceOfficerRequestValidator()
        {
            // A null list fails both NotNull and NotEmpty, while the null guard in Must lets it
            // pass; a list such as [Guid.Empty] passes the first two checks and fails Must.
            RuleFor(x => x.UserIdList)
                .NotNull().WithMessage("User ID list cannot be null.")
                .NotEmpty().WithMessage("User ID list cannot be empty.")
                .Must(userIds => userIds == null || userIds.All(id => id != Guid.Empty))
                .WithMessage("User ID list cannot contain empty GUIDs.");

            RuleFor(x => x.RoleId)
                .NotEqual(Guid.Empty).WithMessage("Role ID cannot be empty.");
        }
    }
}
