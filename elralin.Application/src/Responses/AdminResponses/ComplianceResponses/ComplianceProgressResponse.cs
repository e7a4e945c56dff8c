/*
 * Step progress; the total defaults to 9 unless overwritten.
 */
namespace elralin.Application.Responses.AdminResponses.ComplianceResponses;

public class ComplianceProgressResponse
{
    public int CompletedSteps { get; set; }
    public int TotalSteps { get; set; } = 9;
    public decimal Percentage { get; set; }
}
