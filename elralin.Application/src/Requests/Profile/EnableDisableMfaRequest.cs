/*
 * Holds one user id string as a plain request body, without validation.
 */
namespace elralin.Application.Requests.Profile;

public class EnableDisableMfaRequest
{
    public string userId { get; set; }
}
