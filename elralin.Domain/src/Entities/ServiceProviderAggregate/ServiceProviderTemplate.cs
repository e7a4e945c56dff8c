using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

/// <summary>
/// Reusable agreement template, owned by the parent account (UserId).
/// </summary>
public class ServiceProviderTemplate : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Title { get; set; }
    public ServiceProviderUploadTypeEnum Type { get; set; }
    /// <summary>
    /// Editor text, or the storage path of the uploaded PDF, depending on Type.
    /// </summary>
    public string? Body { get; set; }

    public string? SenderName { get; set; }
    /// <summary>
    /// Storage path of the sender's signature image.
    /// </summary>
    public string? SenderSignature { get; set; }
    public DateTime? SenderSignedAt { get; set; }

    [ForeignKey("ServiceProviderCategory")]
    public Guid ServiceProviderCategoryId { get; set; }
    public ServiceProviderCategory ServiceProviderCategory { get; set; }

    public Guid UserId { get; set; }

    [ForeignKey("CreatedBy")]
    public Guid CreatedById { get; set; }
    public User CreatedBy { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
