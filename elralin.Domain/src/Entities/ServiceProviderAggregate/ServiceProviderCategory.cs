using System.ComponentModel.DataAnnotations.Schema;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ServiceProviderAggregate;

/// <summary>
/// Category for agreement templates, owned by the parent account (UserId).
/// </summary>
public class ServiceProviderCategory : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public string Title { get; set; }
    public Guid UserId { get; set; }

    [ForeignKey("CreatedBy")]
    public Guid CreatedById { get; set; }
    public User CreatedBy { get; set; }

    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
