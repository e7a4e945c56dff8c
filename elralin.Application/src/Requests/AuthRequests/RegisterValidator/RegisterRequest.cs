/*
 * Holds the sign-up form for a person and, when IsOrganization is set, for the organization being
 * registered, including a logo uploaded as an IFormFile. ValidateAsync sends the request through
 * LazyValidator to RegisterRequestValidator and keeps the result in ValidationResult. The
 * validator checks the personal fields, password strength and confirmation, and both agreement
 * flags on every request. Of the organization fields it checks only OrganizationName, and only for
 * organization sign-ups.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Extensions;
using elralin.Shared.Messages;
using System.Threading.Tasks;

namespace elralin.Application.Requests.AuthRequests.RegisterValidator;

public class CustomRegisterRequest : BaseRequestWithValidation
{
    public string FirstName { get; set; }
    public string LastName { get; set; }

    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string CountryCode { get; set; }

    public string JobTitle { get; set; }

    public string Password { get; set; }
    public string ConfirmPassword { get; set; }
    public bool IsAgreeTermsAndConditions { get; set; }
    public bool IsAgreeAutorizedToRegister { get; set; }

    public bool IsOrganization { get; set; }
    public string OrganizationName { get; set; }
    public string OrganizationNumberOfEmployees { get; set; }
    public string OrganizationNumberOfUsers { get; set; }
    public string OrganizationNumberOfExpectedUsers { get; set; }
    public string OrganizationCountryCode { get; set; }
    public string OrganizationPhoneNumber { get; set; }
    public string OrganizationAddress { get; set; }
    public string OrganizationCity { get; set; }
    public string OrganizationState { get; set; }
    public string OrganizationZipCode { get; set; }
    public string OrganizationCountry { get; set; }
    public OrganizationIndustryEnum? OrganizationIndustry { get; set; }
    public string OrganizationIndustryOtherText { get; set; }
    public string OrganizationWebsite { get; set; }
    public IFormFile OrganizationLogo { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<RegisterRequestValidator>(this);
    }
}

public class RegisterRequestValidator : AbstractValidator<CustomRegisterRequest> 
{
    public RegisterRequestValidator() 
    {
        // WithName replaces {PropertyName} for every message in the chain, so an empty value
        // reports "first name is required" rather than a name built from the property.
        RuleFor(req => req.FirstName)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .MinimumLength(2)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("first name");

        RuleFor(req => req.LastName)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .MinimumLength(2)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("last name");


        RuleFor(req => req.Email)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .IsValidEmailAddress()
            .WithMessage("Invalid {PropertyName}! Please provide a valid email address.");

        // MinimumLength counts characters, not digits, so separators count toward the 8. A null
        // value fails only NotEmpty, because the length check skips null.
        RuleFor(req => req.PhoneNumber)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .MinimumLength(8)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("phone number");

        // After NotEmpty has passed, MinimumLength(1) accepts any non-empty code, such as 1.
        RuleFor(req => req.CountryCode)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .MinimumLength(1)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .WithName("country code");

        // Uses the same 6-to-36-character pattern as login and password reset. Under
        // FluentValidation's default cascade, every failing step adds its own error, so Ab1!
        // collects both the length message and the pattern message.
        RuleFor(req => req.Password)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .MinimumLength(6)
            .WithMessage("{PropertyName} length must be at least {MinLength} characters.")
            .Matches(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[^\da-zA-Z]).{6,36}$")
            .WithMessage("{PropertyName} must contain at least one uppercase letter,one lower case, one number, and one special character.")
            ;

        // Equal compares this value with Password, and a mismatch carries the error code
        // PasswordMismatch, the same code that the password reset validator uses.
        RuleFor(req => req.ConfirmPassword)
            .NotEmpty()
            .WithMessage("{PropertyName} is required")
            .Equal(req => req.Password)
            .WithMessage("Password and {PropertyName} doest not match.")
            .WithErrorCode("PasswordMismatch")
            .WithName("confirm password");

        // Must(req => req) passes only when the flag is true, so false, the default for a bool,
        // fails.
        RuleFor(req => req.IsAgreeTermsAndConditions)
            .Must(req => req)
            .WithMessage("You must agree to the terms and conditions.")
            .WithName("terms and conditions");

        // The same true-only check applies to IsAgreeAutorizedToRegister even when IsOrganization
        // is false.
        RuleFor(req => req.IsAgreeAutorizedToRegister)
            .Must(req => req)
            .WithMessage("You must confirm that you are authorized to register this organization.")
            .WithName("autorize to register");


        // The When condition is evaluated for each request: when IsOrganization is false,
        // OrganizationName may be null or empty.
        When(req => req.IsOrganization, () => {
            RuleFor(req => req.OrganizationName)
                .NotEmpty()
                .WithMessage("{PropertyName} is required")
                .WithName("organization name");
        });

    }

}
