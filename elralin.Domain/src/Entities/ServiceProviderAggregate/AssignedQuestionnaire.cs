/*
 * Gathers the AssignedQuestion entities given to one ServiceProvider, with a Status enum and an
 * optional AssignedAt time.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

public class AssignedQuestionnaire : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public DateTime? AssignedAt { get; set; }
    public Guid ServiceProviderId { get; set; }
    public ServiceProvider? ServiceProvider { get; set; }
    public AssignedQuestionnaireStatusEnum Status { get; set; }
    /// <summary>
    /// Null when the questions are not loaded, so check it before enumerating.
    /// </summary>
    public ICollection<AssignedQuestion>? AssignedQuestions { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
