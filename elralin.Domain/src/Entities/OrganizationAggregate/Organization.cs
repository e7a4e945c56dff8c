using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.OrganizationAggregate;

/// <summary>
/// The organisation owned by a parent account; an account has at most one.
/// </summary>
public class Organization : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Name { get; set; }
    public string? NumberOfEmployees { get; set; }
    public string? NumberOfExpectedUsers { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? CountryCode { get; set; }

    /// <summary>
    /// Stored as text through a converter in DatabaseContext; unknown text loads as null.
    /// </summary>
    public OrganizationIndustryEnum? Industry { get; set; }
    public string? IndustryOtherText { get; set; }

    public string? RegistrationNumber { get; set; }
    public string? AdministratorName { get; set; }
    public string? LegalType { get; set; }
    public DateOnly? FoundedDate { get; set; }
    public string? Timezone { get; set; }
    public string? Currency { get; set; }

    public string? Website { get; set; }
    public string? LinkedIn { get; set; }
    public string? Facebook { get; set; }
    public string? Instagram { get; set; }

    public string? Description { get; set; }
    public string? Designation { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
}
