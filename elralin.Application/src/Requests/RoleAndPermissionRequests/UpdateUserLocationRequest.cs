/*
 * Wraps one location id string, as listed in a user update.
 */
namespace elralin.Application.Requests.RoleAndPermissionRequests
{
    public class UpdateUserLocationRequest
    {
        public string LocationId { get; set; }
    }
}
