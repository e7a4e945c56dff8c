using elralin.Domain.Dtos;
using elralin.Domain.Repositories;
using elralin.Infrastructure.SignalRHub;
using Microsoft.AspNetCore.SignalR;

namespace elralin.Infrastructure.Data.Repositories;

/// <summary>
/// The part of ComplianceDashboardRepository (ComplianceDashboardRepository.cs, left out) that the
/// built callers use: the dashboard update push. The KPI query of the left-out versions reads tables
/// the model does not hold, so it returns the empty figures here.
/// </summary>
public partial class ComplianceDashboardRepository(IHubContext<ComplianceDashboardHub> hub) : IComplianceDashboardRepository
{
    public Task<ComplianceDashboardKPI_Dto> GetComplianceDashboardDataAsync(Guid parentId) =>
        Task.FromResult(new ComplianceDashboardKPI_Dto());

    public async Task NotifyComplianceDashboardUpdateAsync()
    {
        // Notify clients connected to the dashboard group
        await hub.Clients.Group("ComplianceDashboardGroup")
            .SendAsync("ComplianceDashboardUpdated");
    }
}
