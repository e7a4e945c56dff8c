/*
 * Returns the same dashboard figures keyed by user id, looks up a user, and notifies of updates;
 * it has no generic repository base.
 */
namespace elralin.Domain.Repositories;

using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;

public interface IUserDashboardRepository
{
    Task<DashboardKPI_Dto> GetDashboardDataAsync(Guid userId);

    Task<User> CheckCurrentUser(Guid userId);

    Task NotifyDashboardUpdateAsync();
}
