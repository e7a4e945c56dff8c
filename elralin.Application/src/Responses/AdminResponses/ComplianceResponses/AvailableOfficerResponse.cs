/*
 * Plain data holder with an id plus a name and email, both defaulting to empty.
 */
namespace elralin.Application.Responses.AdminResponses.ComplianceResponses;

public class AvailableOfficerResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
}
