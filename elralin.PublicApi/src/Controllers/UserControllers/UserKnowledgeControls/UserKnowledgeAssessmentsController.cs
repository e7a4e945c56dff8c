/*
 * Lets an authenticated user list their knowledge assessments, open one, view its result detail
 * and submit answers. Each action delegates to the user knowledge assessment service and returns
 * its result through ToActionResult, so status codes and error shapes are decided by the service
 * and that extension. All four actions require the same view permission, including the submission.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.UserRequests.UserKnowldege;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.PublicApi.ValidationAttributes;

namespace elralin.PublicApi.Controllers.UserControllers.UserKnowledgeControls;

[Route("api/user/knowledge-assessments")]
[ApiVersion("1.0")]
[ApiController]
[Authorize]
public class UserKnowledgeAssessmentsController : ControllerBase
{
    private readonly IUserKnowledgeAssessmentService _service;

    public UserKnowledgeAssessmentsController(IUserKnowledgeAssessmentService service)
    {
        _service = service;
    }

    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.UserResponses.UserKnowledgeAssessmentListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-user-knowledge-assessments.view")]
    public async Task<IActionResult> GetAllAsync([FromQuery] GetAllKnowledgeAssessmentRequest request)
    {
        // Query-string fields of GetAllKnowledgeAssessmentRequest drive the paged list the service
        // returns.
        var result = await _service.GetAllAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// This segment has no :guid constraint, so a non-GUID value still matches this route and is
    /// left to model binding, unlike the result route below, which rejects it during routing.
    /// </summary>
    [HttpGet("{assessmentId}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.UserResponses.UserKnowledgeAssessmentListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-user-knowledge-assessments.view")]
    public async Task<IActionResult> GetByIdAsync(Guid assessmentId)
    {
        var result = await _service.GetByIdAsync(assessmentId);
        return result.ToActionResult();
    }

    [HttpGet("{assessmentId:guid}/result")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Application.Responses.UserResponses.UserKnowledgeAssessmentResultDetailResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-user-knowledge-assessments.view")]
    public async Task<IActionResult> GetResultDetail(Guid assessmentId)
    {
        // The two-segment route cannot clash with the single-segment detail route above.
        var result = await _service.GetResultDetailAsync(assessmentId);
        return result.ToActionResult();
    }


    /// <summary>
    /// Posts to the base route; the assessment being answered must come from the JSON body, and the
    /// Consumes attribute limits the body to application/json.
    /// </summary>
    [HttpPost()]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<elralin.Shared.Responses.PagedResult<elralin.Application.Responses.UserResponses.UserKnowledgeAssessmentListResponse>>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    [HasPermission("my-user-knowledge-assessments.view")]
    public async Task<IActionResult> SubmitUserAssessment([FromBody] SubmitAssessmentRequest request)
    {
        var result = await _service.SubmitAssessmentResponseAsync(request);
        return result.ToActionResult();
    }

}
