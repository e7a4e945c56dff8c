using elralin.Shared.Abstractions;

namespace elralin.Domain.Entities.ComplianceManagement;

/// <summary>
/// Per-organisation compliance settings; UserId is the parent (owner) account.
/// </summary>
public class ComplianceSettings : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid UserId { get; set; }
    /// <summary>
    /// When false, a user can hold only one compliance officer role.
    /// </summary>
    public bool AllowMultipleOfficerRoles { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
