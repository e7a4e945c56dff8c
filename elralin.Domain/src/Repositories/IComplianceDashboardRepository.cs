/*
 * Builds the compliance dashboard figures for a parent id and sends an update notification.
 */
namespace elralin.Domain.Repositories;

using elralin.Domain.Dtos;

public interface IComplianceDashboardRepository
{
    Task<ComplianceDashboardKPI_Dto> GetComplianceDashboardDataAsync(Guid parentId);

    Task NotifyComplianceDashboardUpdateAsync();
}
