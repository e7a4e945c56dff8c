using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Entities.TeamAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

/// <summary>
/// Membership row linking a user to a team; no audit timestamps are kept for it.
/// </summary>
public class TeamUser:BaseEntity
{
    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
    
    //Foreign Keys
    public Guid TeamId { get; set; }
    //Navigation Properties
    public Team Team { get; set; }
}
