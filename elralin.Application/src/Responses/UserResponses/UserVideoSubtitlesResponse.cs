
/*
 * An empty response type with no members to carry.
 */
namespace elralin.Application.Responses.UserResponses;

public class UserVideoSubtitlesResponse
{
}
