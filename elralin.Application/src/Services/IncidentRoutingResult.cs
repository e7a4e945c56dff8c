/*
 * Holds an incident routing outcome; the user id list and reason start empty, not null.
 */
namespace elralin.Application.Services;

public class IncidentRoutingResult
{
    public Guid AssignedInvestigatorId { get; set; }
    public List<Guid> CcUserIds { get; set; } = new();
    public string RoutingReason { get; set; } = string.Empty;
}
