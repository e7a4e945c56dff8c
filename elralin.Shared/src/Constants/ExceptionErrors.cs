/*
 * Shared message text for the case where a user cannot be found.
 */
namespace elralin.Shared.Constants;

public static class ExceptionErrors
{
    public const string UserNotFound = "User not found";
}
