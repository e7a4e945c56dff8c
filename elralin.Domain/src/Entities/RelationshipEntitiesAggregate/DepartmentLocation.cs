using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

/// <summary>
/// Link row placing a department at a location.
/// </summary>
public class DepartmentLocation : BaseEntity, IAggregateRoot
{
    //Foreign Keys
    public Guid DepartmentId { get; set; }
    //Navigation Properties
    public Department Department { get; set; }

    //Foreign Keys
    public Guid LocationId { get; set; }
    //Navigation Properties
    public Location Location { get; set; }
}
