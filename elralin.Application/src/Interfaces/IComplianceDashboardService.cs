/*
 * Declares one call that returns the compliance dashboard KPIs wrapped in an ApiResult.
 */
using elralin.Application.Responses;
using elralin.Shared.Abstractions;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces
{
    public interface IComplianceDashboardService : IAppService
    {
        Task<ApiResult<ComplianceDashboardKPIsResponse>> GetComplianceDashboardDataAsync();
    }
}
