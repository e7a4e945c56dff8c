/*
 * Output shape for an organisation's details, with no logic. It mirrors the organisation part of
 * UpdateOrganizationRequest, adds an Id and holds the image as a string.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses;

/// <summary>
/// An organisation's details with the link to its image, when it has one.
/// </summary>
public class OrganizationDetailResponse
{
    public Guid Id { get; set; }
    /// <summary>
    /// Declared non-nullable but defaulted with null!, so it stays null until the producer assigns
    /// a name.
    /// </summary>
    public string Name { get; set; } = null!;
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
    /// A string here, unlike the IFormFile upload on the update request.
    /// </summary>
    public string? OrganizationImage { get; set; }
    public string? Designation { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
}
