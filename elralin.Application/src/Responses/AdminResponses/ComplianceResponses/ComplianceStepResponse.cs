/*
 * One roadmap step with its number, title, description and status text, strings defaulting empty.
 */
namespace elralin.Application.Responses.AdminResponses.ComplianceResponses;

public class ComplianceStepResponse
{
    public int StepNumber { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
}
