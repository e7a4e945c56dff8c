/*
 * History counterpart of AssignedQuestionnaire, tied to its source by
 * SourceAssignedQuestionnaireId and holding AssignedQuestionHistory rows instead of live
 * questions.
 */
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssignedQuestionnaireHistory: BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public Guid SourceAssignedQuestionnaireId { get; set; }
    public DateTime? AssignedAt { get; set; }
    public Guid ServiceProviderId { get; set; }
    /// <summary>
    /// Stored as a string, unlike the AssignedQuestionnaireStatusEnum on AssignedQuestionnaire.
    /// </summary>
    public string? Status { get; set; }
    public ICollection<AssignedQuestionHistory>? AssignedQuestions { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public ServiceProvider? ServiceProvider { get; set; }
}
