/*
 * Carries the editable fields of a user plus optional team, department and location lists, each
 * entry wrapping one id string. ValidateAsync runs the validator below through LazyValidator and
 * stores the outcome in ValidationResult. The validator checks the first name, email, country
 * code, role id and designation.
 */
using FluentValidation;
using elralin.Shared;
using elralin.Shared.Extensions;
using elralin.Shared.Messages;

namespace elralin.Application.Requests.RoleAndPermissionRequests
{
    public class UpdateUserRequest : BaseRequestWithValidation
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string RoleId { get; set; }
        public string? Designation { get; set; }
        public ICollection<UpdateUserTeamRequest>? Teams { get; set; }
        public ICollection<UpdateUserDepartmentRequest>? Departments { get; set; }
        public ICollection<UpdateUserLocationRequest>? Locations { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<UpdateUserRequestValidator>(this);
        }
    }

    public class UpdateUserRequestValidator : AbstractValidator<UpdateUserRequest>
    {
        public UpdateUserRequestValidator()
        {
            // NotEmpty and MinimumLength both run. An empty string produces two errors, while null
            // produces only the required error, since the length check passes null.
            RuleFor(req => req.FirstName)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .MinimumLength(2)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("first name");

            // There is no WithName here, so {PropertyName} falls back to the default display name
            // derived from Email.
            RuleFor(req => req.Email)
                .NotEmpty().WithMessage("{PropertyName} is required")
                .IsValidEmailAddress().WithMessage("Invalid {PropertyName}! Please provide a valid email address.")
                .MustAsync(async (email, cancellationToken) => await BeUniqueEmail(email, cancellationToken))
                .WithMessage("The email '{PropertyValue}' has already been taken.");

            // This check is skipped for null, empty or whitespace-only codes, so leaving the
            // country code blank is accepted.
            RuleFor(req => req.CountryCode)
                .MinimumLength(1)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("country code")
                .When(req => !string.IsNullOrWhiteSpace(req.CountryCode));

            // The role id is a string here, so NotEmpty rejects null, "" and whitespace-only
            // values.
            RuleFor(req => req.RoleId)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .WithName("role id");

            // The designation is optional, and blank values skip the check. "A" fails, while " A"
            // passes because its length of 2 includes the leading space.
            RuleFor(req => req.Designation)
                .MinimumLength(2)
                .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
                .WithName("designation")
                .When(req => !string.IsNullOrWhiteSpace(req.Designation));
        }

        private async Task<bool> BeUniqueEmail(string email, CancellationToken cancellationToken)
        {
            return true;
        }
    }
}
