/*
 * An answerable question within an assigned questionnaire. It holds the question's Title, Index
 * and Type next to the provider's SelectedAnswer and Comment, and both of those can be null.
 */
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

public class AssignedQuestion : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Title { get; set; }
    public int Index { get; set; }
    public QuestionnaireTypeEnum Type { get; set; }
    /// <summary>
    /// Foreign key to the owning questionnaire; it can be set even when the nullable navigation
    /// below is not loaded.
    /// </summary>
    public Guid AssignedQuestionnaireId { get; set; }
    public AssignedQuestionnaire? AssignedQuestionnaire { get;set; }
    public string? SelectedAnswer { get; set; }
    public string? Comment { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
