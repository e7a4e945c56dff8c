using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement;

/// <summary>
/// One step of an organisation's HIPAA compliance roadmap; UserId is the parent (owner) account.
/// </summary>
public class ComplianceRoadmap : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid UserId { get; set; }
    public int StepNumber { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public ComplianceStepStatusEnum Status { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
