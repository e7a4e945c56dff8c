/*
 * Declares one call that returns the general dashboard KPIs wrapped in an ApiResult.
 */
using System.Threading.Tasks;
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    public interface IDashboardService : IAppService
    {
        Task<ApiResult<DashboardKPIsResponse>> GetDashboardDataAsync();
    }
}
