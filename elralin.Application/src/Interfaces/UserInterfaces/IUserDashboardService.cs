/*
 * Declares a single call that returns DashboardKPIsResponse and takes no arguments, not even a
 * user id.
 */
using elralin.Shared.Abstractions;
using elralin.Application.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Interfaces.UserInterfaces;

public interface IUserDashboardService : IAppService
{
    public Task<ApiResult<DashboardKPIsResponse>> GetUserDashboardDataAsync();
}
