/*
 * Gives an authenticated user a paged list of their learning paths and the detail of a single
 * path. Both actions need the same view permission and forward their input to the user learning
 * path service, whose result ToActionResult turns into the HTTP response.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.LearningRequests;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;

namespace elralin.PublicApi.Controllers.UserControllers.UserLearningPaths;

[Route("api/user/learning-paths")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class UserLearningPathsController : ControllerBase
{
    private readonly IUserLearningPathService _service;

    public UserLearningPathsController(IUserLearningPathService service)
    {
        _service = service;
    }

    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.UserResponses.LearningPathResponses.UserLearningPathListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-user-learning-paths.view")]
    public async Task<IActionResult> GetAllAsync([FromQuery] GetAllLearningPathRequest request)
    {
        // List paging and filtering come from the query string through GetAllLearningPathRequest.
        var result = await _service.GetAllAsync(request);
        return result.ToActionResult();
    }

    [HttpGet("{id:guid}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Application.Responses.UserResponses.LearningPathResponses.UserLearningPathDetailResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-user-learning-paths.view")]
    public async Task<IActionResult> GetDetailAsync(
        Guid id,
        [FromQuery] GetLearningPathDetailRequest request)
    {
        // The path ID comes from the route, constrained to a GUID, while extra detail options come
        // from the query string; both go to the service together.
        var result = await _service.GetDetailAsync(id, request);
        return result.ToActionResult();
    }
}
