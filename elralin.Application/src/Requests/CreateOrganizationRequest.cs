/*
 * Collects an organization's profile, contact details, social links and optional logo image, and
 * validates them through LazyValidator using the validator type declared below. The rules cover
 * only the name, the three social links and the image, so every other field, including Email,
 * passes unchecked. The social link and image rules are skipped entirely when the value is blank
 * or absent.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;
using System;
using System.IO;
using System.Linq;

namespace elralin.Application.Requests
{
    public class CreateOrganizationRequest : BaseRequestWithValidation
    {
        public string Name { get; set; }
        public string AdministratorName { get; set; }

        public string? NumberOfEmployees { get; set; }
        public string Email { get; set; }
        public string? PhoneNumber { get; set; }
        public string? CountryCode { get; set; }

        public OrganizationIndustryEnum? Industry { get; set; }
        public string? IndustryOtherText { get; set; }

        public string? RegistrationNumber { get; set; }
        public string? LegalType { get; set; }
        public DateOnly? FoundedDate { get; set; }
        public string? Timezone { get; set; }
        public string? Currency { get; set; }

        public string? Website { get; set; }
        public string? LinkedIn { get; set; }
        public string? Facebook { get; set; }
        public string? Instagram { get; set; }

        public string? Description { get; set; }

        public IFormFile? OrganizationImage { get; set; }

        public string? Designation { get; set; }
        public string? Address { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? ZipCode { get; set; }
        public string? Country { get; set; }

        /// <summary>
        /// Unlike the sibling requests, the validator is not constructed here. LazyValidator is
        /// given its type, and the result is stored in ValidationResult.
        /// </summary>
        public override async Task ValidateAsync()
        {
            ValidationResult = await LazyValidator.ValidateAsync<CreateOrganizationRequestValidator>(this);
        }
    }

    public class CreateOrganizationRequestValidator : AbstractValidator<CreateOrganizationRequest>
    {
        public CreateOrganizationRequestValidator()
        {
            // WithName makes {PropertyName} render as "name" in both messages. A one-character
            // name such as "A" passes NotEmpty but fails the two-character minimum.
            RuleFor(req => req.Name)
                .NotEmpty().WithMessage("{PropertyName} is required.")
                .MinimumLength(2).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("name");

            RuleFor(req => req.LinkedIn)
                .Must(url =>
                {
                    if (string.IsNullOrWhiteSpace(url)) return true;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;
                    return uri.Host.Contains("linkedin.com", StringComparison.OrdinalIgnoreCase);
                })
                .WithMessage("Invalid LinkedIn URL. Must be a valid LinkedIn URL.")
                .When(req => !string.IsNullOrWhiteSpace(req.LinkedIn));

            // This is the same check as for LinkedIn, against facebook.com.
            RuleFor(req => req.Facebook)
                .Must(url =>
                {
                    if (string.IsNullOrWhiteSpace(url)) return true;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;
                    return uri.Host.Contains("facebook.com", StringComparison.OrdinalIgnoreCase);
                })
                .WithMessage("Invalid Facebook URL. Must be a valid Facebook URL.")
                .When(req => !string.IsNullOrWhiteSpace(req.Facebook));

            // This is the same check as for LinkedIn, against instagram.com.
            RuleFor(req => req.Instagram)
                .Must(url =>
                {
                    if (string.IsNullOrWhiteSpace(url)) return true;
                    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;
                    return uri.Host.Contains("instagram.com", StringComparison.OrdinalIgnoreCase);
                })
                .WithMessage("Invalid Instagram URL. Must be a valid Instagram URL.")
                .When(req => !string.IsNullOrWhiteSpace(req.Instagram));

            // Both Must checks run on the same file, and both are skipped when no image is sent.
            RuleFor(req => req.OrganizationImage)
                .Must(file =>
                {
                    if (file == null) return true;
                    // 5 * 1024 * 1024 is 5,242,880 bytes, and a file of exactly that size still
                    // passes.
                    return file.Length <= 5 * 1024 * 1024;
                })
                .WithMessage("Organization image must be less than 5MB.")
                .Must(file =>
                {
                    if (file == null) return true;
                    var allowedExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif" };
                    // The extension is lowercased first, so "LOGO.PNG" passes; a file name with no
                    // extension fails.
                    var ext = Path.GetExtension(file.FileName).ToLower();
                    return allowedExtensions.Contains(ext);
                })
                .WithMessage("Only .jpg, .jpeg, .png, and .gif files are allowed.")
                .When(req => req.OrganizationImage != null);
        }
    }
}
