/*
 * Extends the generic User repository with dashboard figures fetched by parent id and an update
 * notification.
 */
namespace elralin.Domain.Repositories;

using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Shared.Abstractions;

public interface IDashboardRepository : IAsyncRepository<User>
{
    Task<DashboardKPI_Dto> GetDashboardDataAsync(Guid parentId);

    Task NotifyDashboardUpdateAsync();
}
