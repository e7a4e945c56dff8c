/*
 * Pairs the ordered step list with overall progress; both start non-null and empty.
 */
namespace elralin.Application.Responses.AdminResponses.ComplianceResponses;

public class ComplianceRoadmapResponse
{
    public List<ComplianceStepResponse> Steps { get; set; } = new();
    public ComplianceProgressResponse Progress { get; set; } = new();
}
