/*
 * Holds one permission's id and name, and whether it is granted.
 */
namespace elralin.Application.Responses.AdminResponses;

public class PermissionDetailViewResponse
{
    public Guid Id { get; set; }

    public string Name { get; set; } = null!;

    public bool IsPermitted { get; set; }
}
