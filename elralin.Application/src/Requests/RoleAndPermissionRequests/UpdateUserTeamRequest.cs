/*
 * Wraps one team id string, used by the user update's Teams collection.
 */
namespace elralin.Application.Requests.RoleAndPermissionRequests
{
    public class UpdateUserTeamRequest
    {
        public string TeamId { get; set; }
    }
}
