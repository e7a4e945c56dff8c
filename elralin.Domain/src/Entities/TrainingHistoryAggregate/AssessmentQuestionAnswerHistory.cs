/*
 * Answer option of a question record, carrying its title, label and position with the ids of its
 * question, assessment and training records; only the module link may be null.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using System.Text.Json.Serialization;

namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssessmentQuestionAnswerHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public Guid SourceAssessmentQuestionAnswerId { get; set; }
    public Guid AssessmentQuestionHistoryId { get; set; }
    public Guid AssessmentHistoryId { get; set; }
    public Guid TrainingHistoryId { get; set; }
    public Guid? TrainingModuleHistoryId { get; set; }
    public string? Title { get; set; }
    public string? Label { get; set; }
    /// <summary>
    /// Position of this option among its question's options, held as an int with no range enforced
    /// on it here.
    /// </summary>
    public int Index { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public AssessmentQuestionHistory AssessmentQuestionHistory { get; set; }
    public AssessmentHistory AssessmentHistory { get; set; }
    public TrainingHistory TrainingHistory { get; set; }
    public TrainingModuleHistory TrainingModuleHistory { get; set; }
}
