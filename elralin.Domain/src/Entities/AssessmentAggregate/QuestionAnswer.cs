/*
 * Defines one answer option of an assessment question, with its text, label and position, linked
 * back through AssessmentQuestionId.
 */
namespace elralin.Domain.Entities.AssessmentAggregate;

using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

public class QuestionAnswer : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Title { get; set; }
    public string Label { get; set; }
    /// <summary>
    /// A plain integer; nothing in this type checks it for gaps or duplicates.
    /// </summary>
    public int Index { get; set; }
    public Guid AssessmentQuestionId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public AssessmentQuestion AssessmentQuestion { get; set; }
}
