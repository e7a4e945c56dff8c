/*
 * Describes one security audit event and a group of such events under a date label, with times
 * given as combined, date and time strings.
 */
using elralin.Shared.Enums;

namespace elralin.Application.Responses;

public class SecurityAuditLogEntryResponse
{
    public Guid Id { get; set; }
    public string EventTypeDisplayName { get; set; } = string.Empty;
    public SecurityAuditEventType EventType { get; set; }
    public string Description { get; set; } = string.Empty;
    public string OccurredAt { get; set; } = string.Empty;
    public string OccurredAtDate { get; set; } = string.Empty;
    public string OccurredAtTime { get; set; } = string.Empty;
    public string? ActorUserName { get; set; }
    public string? TargetUserName { get; set; }
}

public class SecurityAuditLogGroupedResponse
{
    public string DateLabel { get; set; } = string.Empty;
    /// <summary>
    /// A string, so ordering by it compares text; it sorts like dates only if its format puts the
    /// year first and pads each part with zeros.
    /// </summary>
    public string DateSortKey { get; set; } = string.Empty;
    public List<SecurityAuditLogEntryResponse> Entries { get; set; } = new();
}
