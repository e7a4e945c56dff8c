/*
 * Wraps a single department id string for use in user updates.
 */
namespace elralin.Application.Requests.RoleAndPermissionRequests
{
    public class UpdateUserDepartmentRequest
    {
        public string DepartmentId { get; set; }
    }
}
