/*
 * Serves compliance dashboard KPI data through a single parameterless GET at
 * api/ComplianceDashboard, open only to authenticated callers. The action forwards to the injected
 * dashboard service and converts its result through the ToActionResult extension, so no data
 * shaping happens here.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Result;

namespace elralin.PublicApi.Controllers.AdminControllers.Compliance;

[Route("api/[controller]")]
[ApiController]
[ApiVersion("1.0")]
[Authorize]
public class ComplianceDashboardController : ControllerBase
{
    private IComplianceDashboardService _complianceDashboardService;

    public ComplianceDashboardController(IComplianceDashboardService complianceDashboardService)
    {
        _complianceDashboardService = complianceDashboardService;
    }

    /// <summary>
    /// Because [HttpGet] has no template, the action answers the controller's base route itself.
    /// </summary>
    [HttpGet]
    [RequestSizeLimit(314572800)] // up to 300 MB
    [Consumes("application/json")]
    [ProducesResponseType(typeof(ApiResponse), (int)200)]
    [ProducesResponseType(typeof(ApiResponse), (int)400)]
    [ProducesResponseType(typeof(ApiResponse), (int)500)]
    [Produces("application/json")]
    public async Task<IActionResult> GetComplianceDashboardKPIs()
    {
        var result = await _complianceDashboardService.GetComplianceDashboardDataAsync();
        return result.ToActionResult();
    }
}
