/*
 * Defines an assessment record that links its questions, its optional setting and reminder, the
 * trainings and learning paths it belongs to, and its assignments to users, teams, departments and
 * locations. It is a base entity marked as an aggregate root, auditable and able to take media
 * attachments. Its four enum properties are stored as text columns. Questions and settings point
 * back to it through AssessmentId.
 */
namespace elralin.Domain.Entities.AssessmentAggregate;

using elralin.Domain.Entities.LearningPathAggregate;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Entities.ReminderAggregate;
using elralin.Domain.Entities.TrainingAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

public class Assessment : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Version { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// The attribute names CreatedBy as the navigation this key backs. That keeps it apart from
    /// UserId and User, which form a second, non-nullable link to a user.
    /// </summary>
    [ForeignKey(name: "CreatedBy")] public Guid? CreatedById { get; set; }
    public Guid UserId { get; set; }
    /// <summary>
    /// Nullable, while the TrainingModule navigation is declared non-nullable, so the navigation
    /// has nothing to point to when this id is null.
    /// </summary>
    public Guid? TrainingModuleId { get; set; }

    /// <summary>
    /// Stored as nvarchar(100), so the column holds text of up to 100 characters; the next three
    /// enums use the same column type.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Column(TypeName = "nvarchar(100)")]
    public AssessmentVisibilityStatusEnum VisibilityStatus { get; set; }

    [System.ComponentModel.DataAnnotations.Schema.Column(TypeName = "nvarchar(100)")]
    public AssessmentCreationTypeEnum AssessmentCreationType { get; set; }

    [System.ComponentModel.DataAnnotations.Schema.Column(TypeName = "nvarchar(100)")]
    public AssessmentTypeEnum AssessmentType { get; set; }

    [System.ComponentModel.DataAnnotations.Schema.Column(TypeName = "nvarchar(100)")]
    public TrainingAssigneeTypeEnum AssigneeType { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// AssessmentSetting has its own IsShuffle flag, and nothing here keeps the two in step.
    /// </summary>
    public bool IsShuffle { get; set; }

    public TrainingModule TrainingModule { get; set; }
    public Reminder? Reminder { get; set; }

    public ICollection<Training> LinkedTrainings { get; set; }
    public ICollection<LearningPath> LearningPaths { get; set; }

    public ICollection<AssessmentQuestion> AssessmentQuestions { get; set; }
    public AssessmentSetting? AssessmentSetting { get; set; }
    public User? User { get; set; }
    public User? CreatedBy { get; set; }

    /// <summary>
    /// One assignment collection for each assignee kind: users, teams, departments and locations.
    /// </summary>
    public ICollection<UserAssessment> UserAssessments { get; set; }
    public ICollection<TeamAssessment> TeamAssessments { get; set; }
    public ICollection<DepartmentAssessment> DepartmentAssessments { get; set; }
    public ICollection<LocationAssessment> LocationAssessments { get; set; }
    public ICollection<KnowledgeAssessmentCategory> KnowledgeAssessmentCategories { get; set; }
}
