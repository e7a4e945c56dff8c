/*
 * Models a learning path owned by UserId and created by CreatedById. Its trainings are held as
 * LearningSequences, along with its categories and an optional final assessment. Collections of
 * user, team, department and location learning links tie it to whoever it is assigned to.
 */
using elralin.Domain.Entities.AssessmentAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

namespace elralin.Domain.Entities.LearningPathAggregate;

/// <summary>
/// An ordered path of trainings (LearningSequences), optionally ending in a final assessment.
/// </summary>
public class LearningPath : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Title { get; set; }
    public string? Description { get; set; }
    public LearningPathVisibilityStatusEnum VisibilityStatus { get; set; }
    /// <summary>
    /// Null until the path is assigned.
    /// </summary>
    public TrainingAssigneeTypeEnum? AssigneeType { get; set; }

    // Foreign keys
    public Guid UserId { get; set; }
    public Guid CreatedById { get; set; }
    /// <summary>
    /// Optional final assessment of the path.
    /// </summary>
    public Guid? AssessmentId { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    // Navigation properties
    public User User { get; set; } = null!;
    /// <summary>
    /// The null! initializer only silences nullable warnings; the navigation stays null until it is
    /// loaded or assigned.
    /// </summary>
    public User CreatedBy { get; set; } = null!;
    public Assessment? Assessment { get; set; }
    /// <summary>
    /// Collections start as empty lists, so a new path can be added to or enumerated without null
    /// checks; on a loaded entity they hold only what was included.
    /// </summary>
    public ICollection<LearningSequence> LearningSequences { get; set; } = new List<LearningSequence>();
    public ICollection<LearningPathCategory> LearningPathCategories { get; set; } = new List<LearningPathCategory>();
    public ICollection<UserLearning> UserLearnings { get; set; } = new List<UserLearning>();
    public ICollection<TeamLearning> TeamLearnings { get; set; } = new List<TeamLearning>();
    public ICollection<DepartmentLearning> DepartmentLearnings { get; set; } = new List<DepartmentLearning>();
    public ICollection<LocationLearning> LocationLearnings { get; set; } = new List<LocationLearning>();
}
