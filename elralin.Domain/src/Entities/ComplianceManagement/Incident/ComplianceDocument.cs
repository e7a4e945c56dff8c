using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

// Callers (incident and policy services, Policy.cs) import this namespace, not the folder's.
namespace elralin.Domain.Entities.ComplianceManagement.Incident;

/// <summary>
/// An uploaded file attached to a policy or an incident; EntityType says which, and only the
/// matching foreign key (PolicyId or IncidentId) is set.
/// </summary>
public class ComplianceDocument : BaseEntity, IAggregateRoot, IAuditableEntity
{
    /// <summary>
    /// Original file name as uploaded.
    /// </summary>
    public string FileName { get; set; }
    /// <summary>
    /// Storage key of the stored file.
    /// </summary>
    public string UniqueFileName { get; set; }
    public EntityTypeEnum EntityType { get; set; }

    public Guid? PolicyId { get; set; }
    public Policy? Policy { get; set; }

    public Guid? IncidentId { get; set; }
    public Incident? Incident { get; set; }

    public Guid CreatedById { get; set; }
    public Guid UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
