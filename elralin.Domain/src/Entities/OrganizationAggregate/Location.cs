/*
 * Describes a named location of an organisation, with optional address and phone fields, a status
 * and an owning user, joined to departments and users through link rows.
 */
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.OrganizationAggregate;

public class Location : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Name { get; set; }
    /// <summary>
    /// Name is the one non-nullable text field; every address and contact field may be left null.
    /// </summary>
    public string? AddressLine1 { get; set; }
    public string? Country { get; set; }
    public string? State { get; set; }
    public string? City { get; set; }
    public string? ZipCode { get; set; }
    public string? PhoneNumber { get; set; }

    /// <summary>
    /// Active is 0, so a new location starts active.
    /// </summary>
    public LocationStatusTypes Status { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    //Foreign Keys
    public Guid OrganizationId { get; set; }
    //Navigation Properties
    public Organization Organization { get; set; }

    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }

    /// <summary>
    /// These collections start as empty lists, so a new location can be given departments and users
    /// without initialising them.
    /// </summary>
    public ICollection<DepartmentLocation> DepartmentLocations { get; set; } = new List<DepartmentLocation>();
    public ICollection<UserLocation> UserLocations { get; set; } = new List<UserLocation>();
}
