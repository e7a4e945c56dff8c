/*
 * Exposes one authenticated GET at api/Dashboard that returns KPI data from IDashboardService,
 * converted to an HTTP response by ToActionResult.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;

namespace elralin.PublicApi.Controllers.AdminControllers
{
    [Route("api/[controller]")]
    [ApiVersion("1.0")]
    [ApiController]
    [Authorize]
    public class DashboardController : ControllerBase
    {
        private IDashboardService _dashboardService;

        public DashboardController(IDashboardService _dashboardService)
        {
            // The constructor parameter has the same name as the field, so this. is what targets
            // the field; without it the parameter would be assigned to itself and the field would
            // stay null.
            this._dashboardService = _dashboardService;
        }

        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [RequestSizeLimit(314572800)]
        [ProducesResponseType(typeof(ApiResponse), 200)]
        [ProducesResponseType(typeof(ApiResponse), 400)]
        [ProducesResponseType(typeof(ApiResponse), 500)]
        public async Task<IActionResult> GetDashboardKPIs()
        {
            // No arguments are passed, so anything that narrows the KPIs is decided inside the
            // service.
            var result = await _dashboardService.GetDashboardDataAsync(); 

            return result.ToActionResult();
        }
    }
}
