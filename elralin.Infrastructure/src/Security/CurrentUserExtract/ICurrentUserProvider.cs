/*
 * Supplies a CurrentUser to callers through one method.
 */
namespace elralin.Infrastructure.Security.CurrentUserExtract;

public interface ICurrentUserProvider
{
    CurrentUser GetCurrentUser();
}
