/*
 * Holds a single flag about allowing multiple officer roles.
 */
namespace elralin.Application.Responses.AdminResponses.ComplianceResponses;

public class ComplianceSettingsResponse
{
    public bool AllowMultipleOfficerRoles { get; set; }
}
