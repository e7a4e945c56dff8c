using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;

namespace elralin.Domain.Entities.SecurityAuditAggregate;

/// <summary>
/// One security event in an organisation's audit trail.
/// </summary>
public class SecurityAuditLog : BaseEntity, IAggregateRoot
{
    /// <summary>
    /// The organisation owner (parent account) the event is filed under.
    /// </summary>
    public Guid UserId { get; set; }

    public SecurityAuditEventType EventType { get; set; }
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Optional extra data, serialised as JSON.
    /// </summary>
    public string? PayloadJson { get; set; }
    public DateTime OccurredAt { get; set; }

    /// <summary>
    /// Who performed the action, when known.
    /// </summary>
    public Guid? ActorUserId { get; set; }
    public User? ActorUser { get; set; }

    /// <summary>
    /// The user the action was performed on, when there is one.
    /// </summary>
    public Guid? TargetUserId { get; set; }
    public User? TargetUser { get; set; }
}
