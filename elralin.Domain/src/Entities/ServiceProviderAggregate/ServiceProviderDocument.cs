using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

/// <summary>
/// A file uploaded for a service provider (for example a vendor assessment).
/// </summary>
public class ServiceProviderDocument : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid ServiceProviderId { get; set; }
    public ServiceProviderDocumentTypeEnum DocumentType { get; set; }
    public string? FileName { get; set; }
    /// <summary>
    /// Storage path of the file.
    /// </summary>
    public string? FilePath { get; set; }
    /// <summary>
    /// File extension including the dot, e.g. ".pdf".
    /// </summary>
    public string? FileType { get; set; }

    public Guid CreatedById { get; set; }
    public Guid UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
