/*
 * A predefined security question with text, sort order and an active flag; new instances start
 * active, stamped with the current UTC time.
 */
using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.UserAggregate;

public class SecurityQuestion : BaseEntity,IAggregateRoot,IAuditableEntity
{
    public string Text { get; set; } = string.Empty;
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAt { get; set; }
}
