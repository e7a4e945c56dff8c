/*
 * Models a named team owned by a user, grouping members through TeamUser rows and attaching to
 * departments through DepartmentTeam rows.
 */
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.TeamAggregate;

public class Team : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Name { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }

    /// <summary>
    /// Both collections start empty rather than null.
    /// </summary>
    public ICollection<TeamUser> TeamUsers { get; set; } = new List<TeamUser>();
    public ICollection<DepartmentTeam> DepartmentTeams { get; set; } = new List<DepartmentTeam>();
}
