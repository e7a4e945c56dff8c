/*
 * Declares the FluentValidation rules for an organization update: the name is always checked,
 * while every other field is checked only when the request supplies it. Each optional rule sits in
 * a When block keyed on that field being non-blank or non-null, so leaving a field out never
 * produces an error for it. The rules only read the request; they do not change it.
 */
using FluentValidation;

namespace elralin.Application.Requests;

public class UpdateOrganizationRequestValidator : AbstractValidator<UpdateOrganizationRequest>
{
    public UpdateOrganizationRequestValidator()
    {
        // Whitespace-only names fail NotEmpty, and a one-character name such as "A" passes
        // NotEmpty but fails MinimumLength(2); WithName makes {PropertyName} appear as "name" in
        // both messages.
        RuleFor(req => req.Name)
            .NotEmpty().WithMessage("{PropertyName} is required.")
            .MinimumLength(2).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
            .WithName("name");

        // Legal Type validations
        When(req => !string.IsNullOrWhiteSpace(req.LegalType), () =>
        {
            RuleFor(req => req.LegalType)
                .MinimumLength(2).WithMessage("The {PropertyName} length must not be less than {MinLength} characters.")
                .WithName("legal type");
        });

        // FoundedDate validations
        When(req => req.FoundedDate.HasValue, () =>
        {
            RuleFor(req => req.FoundedDate)
                .Must(date => !date.HasValue || date <= DateOnly.FromDateTime(DateTime.UtcNow.Date))
                .WithMessage("Founded date cannot be in the future.");
        });

        // Timezone validations
        When(req => !string.IsNullOrWhiteSpace(req.Timezone), () =>
        {
            RuleFor(req => req.Timezone)
                .Must(timezone => string.IsNullOrWhiteSpace(timezone) || 
                       TimeZoneInfo.GetSystemTimeZones().Any(tz => tz.Id == timezone))
                .WithMessage("Invalid timezone specified.");
        });

        // Currency validations
        When(req => !string.IsNullOrWhiteSpace(req.Currency), () =>
        {
            // Only characters are counted, so any three characters pass and two or four fail.
            RuleFor(req => req.Currency)
                .Length(3).WithMessage("Currency code must be 3 characters long.");
        });

        // LinkedIn validations
        When(req => !string.IsNullOrWhiteSpace(req.LinkedIn), () =>
        {
            RuleFor(req => req.LinkedIn)
                .Must(url => string.IsNullOrWhiteSpace(url) || 
                            (Uri.TryCreate(url, UriKind.Absolute, out var uri) && 
                             uri.Host.Contains("linkedin.com", StringComparison.OrdinalIgnoreCase)))
                .WithMessage("Invalid LinkedIn URL. Must be a valid LinkedIn URL.");
        });

        // Facebook validations
        When(req => !string.IsNullOrWhiteSpace(req.Facebook), () =>
        {
            // This is the same check as for LinkedIn, with facebook.com as the host text.
            RuleFor(req => req.Facebook)
                .Must(url => string.IsNullOrWhiteSpace(url) || 
                            (Uri.TryCreate(url, UriKind.Absolute, out var uri) && 
                             uri.Host.Contains("facebook.com", StringComparison.OrdinalIgnoreCase)))
                .WithMessage("Invalid Facebook URL. Must be a valid Facebook URL.");
        });

        // Instagram validations
        When(req => !string.IsNullOrWhiteSpace(req.Instagram), () =>
        {
            // This is the same check again, with instagram.com as the host text.
            RuleFor(req => req.Instagram)
                .Must(url => string.IsNullOrWhiteSpace(url) || 
                            (Uri.TryCreate(url, UriKind.Absolute, out var uri) && 
                             uri.Host.Contains("instagram.com", StringComparison.OrdinalIgnoreCase)))
                .WithMessage("Invalid Instagram URL. Must be a valid Instagram URL.");
        });

        // OrganizationImage validations
        When(req => req.OrganizationImage != null, () =>
        {
            RuleFor(req => req.OrganizationImage)
                .Must(file => file == null || file.Length <= 5 * 1024 * 1024) // 5MB limit
                .WithMessage("Organization image must be less than 5MB.");
            
            RuleFor(req => req.OrganizationImage)
                .Must(file => {
                    if (file == null) return true;
                    var allowedExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif" };
                    // Lower-casing lets "photo.PNG" pass; a file name with no extension gives an
                    // empty string, which is not in the list and fails.
                    var extension = Path.GetExtension(file.FileName).ToLower();
                    return allowedExtensions.Contains(extension);
                })
                .WithMessage("Only .jpg, .jpeg, .png, and .gif files are allowed.");
        });
    }
}
