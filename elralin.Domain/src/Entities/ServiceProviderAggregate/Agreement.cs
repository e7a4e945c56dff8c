using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

/// <summary>
/// An agreement (BAA or similar) sent to a service provider. UserId is the parent (owner) account.
/// </summary>
public class Agreement : BaseEntity, IAggregateRoot, IAuditableEntity, IMediaAttachmentable
{
    public string Title { get; set; }
    /// <summary>
    /// How the content was supplied (editor/template, uploaded file or link).
    /// </summary>
    public ServiceProviderUploadTypeEnum Type { get; set; }
    public AgreementTypeEnum AgreementType { get; set; }
    /// <summary>
    /// Editor/template text, or the storage path or link, depending on Type.
    /// </summary>
    public string? Body { get; set; }
    public AgreementStatusEnum Status { get; set; }
    public string? RecipientEmail { get; set; }
    public DateTime? AssignedAt { get; set; }

    // Sender details
    public string SenderCompanyName { get; set; }
    public string SenderName { get; set; }
    /// <summary>
    /// Storage path of the sender's signature image.
    /// </summary>
    public string? SenderSignature { get; set; }
    public DateTime? SenderSignedAt { get; set; }

    // Provider details
    public string? ProviderCompanyName { get; set; }
    public string? ProviderName { get; set; }
    /// <summary>
    /// Storage path of the provider's signature image.
    /// </summary>
    public string? ProviderSignature { get; set; }
    public DateTime? ProviderSignedAt { get; set; }
    /// <summary>
    /// Storage path of the final signed document.
    /// </summary>
    public string? SignedAgreementPath { get; set; }

    public Guid ServiceProviderId { get; set; }
    public ServiceProvider? ServiceProvider { get; set; }

    public Guid UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
