/*
 * A questionnaire template with a Title and a QuestionnaireTypeEnum Type that owns the Question
 * entities pointing back to it.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

public class Questionnaire: BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Title { get; set; }
    public QuestionnaireTypeEnum Type { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Nullable; callers must handle a null collection.
    /// </summary>
    public ICollection<Question>? Questions { get; set; }
}
