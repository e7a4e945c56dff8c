using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

/// <summary>
/// HIPAA documentation recorded for a service provider. Depending on SourceType the content is a
/// file (FilePath/FileName), a link (UrlLink) or a text note (TextNote).
/// </summary>
public class ServiceProviderHipaaDocumentation : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid ServiceProviderId { get; set; }
    public HipaaDocumentTypeEnum DocumentType { get; set; }
    public HipaaSourceTypeEnum SourceType { get; set; }

    public string? FilePath { get; set; }
    public string? FileName { get; set; }
    public string? UrlLink { get; set; }
    public string? TextNote { get; set; }

    public string? Summary { get; set; }
    public DateTime? EffectiveDate { get; set; }
    public DateTime? NextReviewDate { get; set; }
    public string? InternalNotes { get; set; }
    public HipaaDocumentStatusEnum Status { get; set; }

    [ForeignKey("CreatedBy")]
    public Guid CreatedById { get; set; }
    public User CreatedBy { get; set; }

    public Guid UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
