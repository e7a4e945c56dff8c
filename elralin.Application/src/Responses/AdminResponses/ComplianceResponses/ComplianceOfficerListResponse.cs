/*
 * Describes one compliance role by id, type, description and required flag, along with a primary
 * and a secondary officer slot.
 */
namespace elralin.Application.Responses.AdminResponses.ComplianceResponses;

public class ComplianceOfficerListResponse
{
    public Guid ComplianceRoleId { get; set; }
    public string RoleType { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public bool IsRequired { get; set; }
    /// <summary>
    /// Officer ids and names are nullable, so either slot may be empty independently.
    /// </summary>
    public Guid? PrimaryOfficerId { get; set; }
    public string? PrimaryOfficerName { get; set; }
    public Guid? SecondaryOfficerId { get; set; }
    public string? SecondaryOfficerName { get; set; }
}
