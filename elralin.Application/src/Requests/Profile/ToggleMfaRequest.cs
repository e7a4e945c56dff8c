/*
 * Carries a user ID string and an MFA flag, unvalidated here.
 */
namespace elralin.Application.Requests.Profile
{
    public class ToggleMfaRequest
    {
        public string userId { get; set; }
        public bool IsMfa { get; set; }
    }
}
