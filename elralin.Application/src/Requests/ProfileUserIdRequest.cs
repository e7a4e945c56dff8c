/*
 * Holds one user id as a string, with no validation.
 */
namespace elralin.Application.Requests
{
    public class ProfileUserIdRequest
    {
        public string userId { get; set; }

    }
}
