/*
 * A template question that belongs to one Questionnaire through QuestionnaireId and carries a
 * Title and an integer Index.
 */
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

public class Question : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Title { get; set; }
    public int Index { get; set; }
    /// <summary>
    /// Links back to the Questionnaire whose Questions collection holds this entity.
    /// </summary>
    public Guid QuestionnaireId { get; set; }
    public Questionnaire? Questionnaire { get;set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
