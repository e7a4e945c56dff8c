/*
 * Defines one question of an assessment, linked back through AssessmentId, with its score,
 * position, type, expected answer and answer options.
 */
namespace elralin.Domain.Entities.AssessmentAggregate;

using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.Training;

public class AssessmentQuestion : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Title { get; set; }
    public Guid AssessmentId { get; set; }
    public int Score { get; set; }
    public int Index { get; set; }
    public QuestionTypeEnum QuestionType { get; set; }
    /// <summary>
    /// Starts as an empty string rather than null, so a new question with no answer set reads as
    /// empty.
    /// </summary>
    public string CorrectAnswer { get; set; } = string.Empty;
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public ICollection<QuestionAnswer> QuestionAnswers { get; set; }
    public Assessment Assessment { get; set; }
}
