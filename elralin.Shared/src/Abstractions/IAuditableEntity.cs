/*
 * Entities carrying a required creation time and an optional last-update time.
 */
namespace elralin.Shared.Abstractions;

public interface IAuditableEntity
{
    DateTime? UpdatedAt { get; set; }
    DateTime CreatedAt { get; set; }
}
