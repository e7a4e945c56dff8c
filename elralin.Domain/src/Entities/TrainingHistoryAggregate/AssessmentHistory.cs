/*
 * Assessment record that keeps a title, description, version and four enum classifications, with
 * optional links to a training history, audit log, module history and user. Every foreign key here
 * is a nullable Guid, so the record can stand without any of those parents. Its collections join
 * it to linked trainings, learning paths, its questions, one setting record and per-user, per-team
 * and per-department assignment rows.
 */
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssessmentHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public Guid? SourceAssessmentId { get; set; }
    public Guid? TrainingHistoryId { get; set; }
    public Guid? TrainingAuditLogId { get; set; }
    public string? Version { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// The column type stores the enum as text of at most 100 characters rather than as a number,
    /// and the same mapping applies to the three enums below.
    /// </summary>
    [Column(TypeName = "nvarchar(100)")]
    public AssessmentVisibilityStatusEnum VisibilityStatus { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public AssessmentCreationTypeEnum AssessmentCreationType { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public AssessmentTypeEnum AssessmentType { get; set; }

    [Column(TypeName = "nvarchar(100)")]
    public TrainingAssigneeTypeEnum AssigneeType { get; set; }
    public Guid? TrainingModuleHistoryId { get; set; }
    public Guid? UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public TrainingHistory TrainingHistory { get; set; }
    public TrainingAuditLog TrainingAuditLog { get; set; }
    public TrainingModuleHistory TrainingModule { get; set; }
    public User User { get; set; }
    public ICollection<TrainingHistory> LinkedTrainings { get; set; }
    public ICollection<LearningPathHistory> LearningPaths { get; set; }
    public ICollection<AssessmentQuestionHistory> AssessmentQuestions { get; set; }
    public AssessmentSettingHistory AssessmentSetting { get; set; }
    public ICollection<UserAssessmentHistory> UserAssessments { get; set; }
    public ICollection<TeamAssessmentHistory> TeamAssessments { get; set; }
    public ICollection<DepartmentAssessmentHistory> DepartmentAssessments { get; set; }
}
