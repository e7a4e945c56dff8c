/*
 * Exposes admin endpoints under api/Questionnaire for listing questionnaires page by page, listing
 * them grouped, and removing one by id, all delegated to the admin service-provider service.
 * Unlike the certificate controllers, these actions only check that the caller is authenticated
 * and carry no permission attribute.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Application.Services;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Responses;

namespace elralin.PublicApi.Controllers.AdminControllers;

[Route("api/[controller]")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class QuestionnaireController : ControllerBase
{
    private readonly IAdminServiceProviderService _service;
    public QuestionnaireController(IAdminServiceProviderService service)
    {
        _service = service;
    }

    /// <summary>
    /// Paging and filter values come from the query string into GetServiceProviderRequest. The
    /// service returns a PagedResult wrapped in its result type.
    /// </summary>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<QuestionnaireListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetAllQuestionnaireAsync([FromQuery] GetServiceProviderRequest request)
    {
        var result = await _service.GetAllQuestionnaireAsync(request);
        return result.ToActionResult();
    }

    [HttpGet("grouped-by")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<QuestionnaireListResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetAllGroupedByQuestionnaireAsync()
    {
        var result = await _service.GetAllGroupedByQuestionnaireAsync();
        return result.ToActionResult();
    }

    /// <summary>
    /// Removes the questionnaire whose id is taken from the route. The guid constraint keeps
    /// non-GUID paths from reaching the service, and the outcome of the removal is reported only
    /// through the service result.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<PagedResult<QuestionnaireListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> RemoveProviderQuestionnaireAsync(Guid id)
    {
        var result = await _service.RemoveProviderQuestionnaireAsync(id);
        return result.ToActionResult();
    }
}
