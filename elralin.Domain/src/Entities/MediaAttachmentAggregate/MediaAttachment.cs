using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.MediaAttachmentAggregate;

/// <summary>
/// A stored file attached to any IMediaAttachmentable entity, found by owner id, owner type name
/// and slot index.
/// </summary>
public class MediaAttachment : BaseEntity, IAggregateRoot, IAuditableEntity
{
    /// <summary>
    /// Storage path of the file; reads may replace it with a signed URL on untracked copies.
    /// </summary>
    public string FilePath { get; set; }

    public Guid MediaAttachmentableId { get; set; }

    /// <summary>
    /// Type name of the owner, e.g. nameof(Organization).
    /// </summary>
    public string MediaAttachmentableType { get; set; }

    /// <summary>
    /// Slot number per owner; uploads default to 1.
    /// </summary>
    public int Index { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }

    //Foreign Keys
    public Guid UserId { get; set; }
    //Navigation Properties
    public User User { get; set; }
}
