/*
 * Question record holding its title, score, position, type and expected answer, tied to an
 * assessment and a training record and optionally to a module, with its answer options held in
 * QuestionAnswers.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;
using System.Text.Json.Serialization;

namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssessmentQuestionHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public Guid SourceAssessmentQuestionId { get; set; }
    public Guid AssessmentHistoryId { get; set; }
    public Guid TrainingHistoryId { get; set; }
    public Guid? TrainingModuleHistoryId { get; set; }
    public string? Title { get; set; }
    public int Score { get; set; }
    public int Index { get; set; }
    public QuestionTypeEnum QuestionType { get; set; }
    /// <summary>
    /// Defaults to an empty string, so a newly created question never starts with a null expected
    /// answer.
    /// </summary>
    public string CorrectAnswer { get; set; } = string.Empty;
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public AssessmentHistory AssessmentHistory { get; set; }
    public TrainingHistory TrainingHistory { get; set; }
    public TrainingModuleHistory TrainingModuleHistory { get; set; }
    public ICollection<AssessmentQuestionAnswerHistory> QuestionAnswers { get; set; }
}
