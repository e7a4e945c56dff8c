/*
 * A role assigned to a user, giving the role id, its name and the user id.
 */
namespace elralin.Application.Responses.RoleAndPermissionResponse;
public class RoleResponse
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Guid UserId { get; set; }
}
