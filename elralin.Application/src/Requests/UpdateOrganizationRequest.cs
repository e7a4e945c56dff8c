/*
 * Form-bound request for editing an organisation. It carries the organisation's profile fields, an
 * optional uploaded image and the User-prefixed fields for the account holder. ValidateAsync runs
 * UpdateOrganizationRequestValidator through LazyValidator and keeps the outcome in
 * ValidationResult.
 */
using Microsoft.AspNetCore.Http;
using elralin.Shared;
using elralin.Shared.Enums;
using elralin.Shared.Messages;

namespace elralin.Application.Requests;

/// <summary>
/// The organisation's details and the parent account holder's own details, edited together.
/// </summary>
public class UpdateOrganizationRequest : BaseRequestWithValidation
{
    /// <summary>
    /// Name is the only string declared non-nullable; every other field may be left null.
    /// </summary>
    public string Name { get; set; }
    public string? AdministratorName { get; set; }
    public string? NumberOfEmployees { get; set; }
    public string? Email { get; set; }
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
    /// <summary>
    /// An uploaded file here, while OrganizationDetailResponse returns the image as a string.
    /// </summary>
    public IFormFile? OrganizationImage { get; set; }
    public string? Designation { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }

    /// <summary>
    /// These User-prefixed values are separate from the organisation's own Email, PhoneNumber and
    /// CountryCode above, though they travel in the same request.
    /// </summary>
    public string? UserFirstName { get; set; }
    public string? UserLastName { get; set; }
    public string? UserJobTitle { get; set; }
    public string? UserCountryCode { get; set; }
    public string? UserPhoneNumber { get; set; }

    public override async Task ValidateAsync()
    {
        ValidationResult = await LazyValidator.ValidateAsync<UpdateOrganizationRequestValidator>(this);
    }
}
