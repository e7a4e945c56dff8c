/*
 * Carries editable profile fields. ValidateAsync runs ProfileUpdateRequestValidator on this
 * instance and stores the outcome in the inherited ValidationResult. Names are required, phone
 * number and country code are length-checked only when supplied, and JobTitle has no rule.
 */
using FluentValidation;

using elralin.Shared;
using elralin.Shared.Messages;


namespace elralin.Application.Requests.Profile
{

    public class ProfileUpdateRequest : BaseRequestWithValidation
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string JobTitle { get; set; }
        public string PhoneNumber { get; set; }
        public string CountryCode { get; set; }

        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<ProfileUpdateRequestValidator>(this);
        }
    }

    public class ProfileUpdateRequestValidator : AbstractValidator<ProfileUpdateRequest>
    {
        public ProfileUpdateRequestValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only names. "Al" passes, while "A" fails
            // only the two-character minimum.
            RuleFor(req => req.FirstName)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .MinimumLength(2)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("first name");

            RuleFor(req => req.LastName)
                .NotEmpty()
                .WithMessage("{PropertyName} is required.")
                .MinimumLength(2)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("last name");

            // The When clause skips this rule for null, empty or whitespace phone numbers, so
            // leaving one out is allowed. "1234567" fails at seven characters.
            RuleFor(req => req.PhoneNumber)
                .MinimumLength(8)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("phone number")
                .When(req => !string.IsNullOrWhiteSpace(req.PhoneNumber));

            // This follows the same pattern: an absent country code passes, while "1" fails the
            // two-character minimum.
            RuleFor(req => req.CountryCode)
                .MinimumLength(2)
                .WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("country code")
                .When(req => !string.IsNullOrWhiteSpace(req.CountryCode));
        }
    }
}
