using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;

namespace elralin.Domain.Entities.ComplianceManagement.Incident;

/// <summary>
/// One required breach notification (covered entity, individuals, OCR/HHS, media) for an
/// incident. It needs either an InternalDeadline or IsNotApplicable with a NotApplicableNote.
/// </summary>
public class BreachNotificationSetting : BaseEntity, IAggregateRoot, IAuditableEntity
{
    public Guid IncidentId { get; set; }
    public BreachNotificationTypeEnum NotificationType { get; set; }
    public string RegulatoryContext { get; set; }
    public DateTime? InternalDeadline { get; set; }
    public bool IsNotApplicable { get; set; }
    public string? NotApplicableNote { get; set; }
    public string? Note { get; set; }
    public BreachNotificationStatusEnum Status { get; set; }
    public DateTime? CompletedDate { get; set; }

    public Guid UserId { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime CreatedAt { get; set; }
}
