/*
 * History counterpart of AssignedQuestion. It keeps Title, Index, SelectedAnswer and Comment but
 * no Type, and links to its source question and its parent history record by id.
 */
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.TrainingHistoryAggregate;

public class AssignedQuestionHistory : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    /// <summary>
    /// Id of the AssignedQuestion this row mirrors; there is no navigation property to it.
    /// </summary>
    public Guid SourceAssignedQuestionId { get; set; }
    public Guid AssignedQuestionnaireHistoryId { get; set; }
    public string? Title { get; set; }
    public int Index { get; set; }
    public string? SelectedAnswer { get; set; }
    public string? Comment { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
