/*
 * Links one team to one learning path; each row holds exactly one of each key, so a team on three
 * paths has three rows.
 */
using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.TeamAggregate;

namespace elralin.Domain.Entities.RelationshipEntitiesAggregate;

public class TeamLearning:BaseEntity
{
    //Foreign Keys
    public Guid TeamId { get; set; }
    //Navigation Properties
    public Team Team { get; set; }
    
    //Foreign Keys
    public Guid LearningPathId { get; set; }
    //Navigation Properties
    public LearningPath LearningPath { get; set; }
}
