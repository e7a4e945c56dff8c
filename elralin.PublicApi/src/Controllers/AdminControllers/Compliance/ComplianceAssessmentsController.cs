/*
 * Exposes the compliance assessment workflow over HTTP. It lists templates and paged instances,
 * starts an instance, reads templates and their questions, and submits answers as form data. It
 * also reads reports, gap summaries and remediation lists, flags annual frequency, exports files
 * and resumes work. Every action passes its bound input to the one injected service and turns the
 * returned ApiResult into the response through the ToActionResult extension, so status codes and
 * payload shape are decided outside this class. Submit is the only action that reshapes input
 * first, filling Answers from the raw form when binding left it empty. ExportReport is the only
 * action that skips ToActionResult, returning a file on success.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;
using elralin.Application.Responses.ComplianceManagement.ComplianceAssessment;
using elralin.PublicApi.Extensions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.PublicApi.Controllers.AdminControllers.Compliance;
/// <summary>
/// Routes resolve under api/ComplianceAssessments, since [controller] takes the class name without
/// its Controller suffix. [Authorize] makes every action require an authenticated caller, and
/// [ApiController] answers 400 before an action runs when binding fails, for example a route id
/// that is not a valid Guid.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class ComplianceAssessmentsController : ControllerBase
{
    /// <summary>
    /// Set once through constructor injection and shared by every action; the class holds no other
    /// state between requests.
    /// </summary>
    private readonly IComplianceAssessmentService _service;

    public ComplianceAssessmentsController(IComplianceAssessmentService service)
    {
        _service = service;
    }

    /// <summary>
    /// Get all templates for library
    /// </summary>
    [HttpGetAttribute("get-all")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<ICollection<ComplianceAssessmentTemplateResponse>>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetAll()
    {
        // Takes no parameters, so any filtering or scoping of the returned templates happens
        // inside the service.
        ApiResult<ICollection<ComplianceAssessmentTemplateResponse>> result = await this._service.GetAllComplianceAssessmentsAsync();
        return result.ToActionResult();
    }

    /// <summary>
    /// Get assessments filtered by type with pagination
    /// </summary>
    [HttpGetAttribute("get-by-type")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<PagedResult<ComplianceAssessmentInstanceResponse>>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetByType([FromQuery] GetAssessmentsByTypeRequest request)
    {
        // Each property of the request is bound from the query string by name, so the type filter
        // and paging values travel as query parameters rather than a body.
        ApiResult<PagedResult<ComplianceAssessmentInstanceResponse>> result = await this._service.GetAssessmentsByTypeAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// Start a new assessment instance
    /// </summary>
    [HttpPostAttribute("start-new")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<ComplianceAssessmentDetailResponse>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)400)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> StartNew([FromBody] CreateAssessmentInstanceRequest request)
    {
        // The JSON body is bound into the request and passed on unchanged; on success the response
        // carries the created instance's full detail rather than only an id.
        ApiResult<ComplianceAssessmentDetailResponse> result = await this._service.StartNewAssessmentAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// Get a specific assessment instance
    /// </summary>
    [HttpGetAttribute("get-instance/{id}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<ComplianceAssessmentDetailResponse>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetInstance(Guid id)
    {
        ApiResult<ComplianceAssessmentDetailResponse> result = await this._service.GetAssessmentInstanceAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Get assessment template details
    /// </summary>
    [HttpGetAttribute("get-template/{id}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<ComplianceAssessmentTemplateResponse>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetTemplate(Guid id)
    {
        ApiResult<ComplianceAssessmentTemplateResponse> result = await this._service.GetAssessmentTemplateAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Get template questions for wizard creation
    /// </summary>
    [HttpGetAttribute("get-template-questions/{templateId}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<TemplateQuestionsResponse>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetTemplateQuestions(Guid templateId)
    {
        // The template id comes from the route segment named templateId, not id as in the
        // neighbouring actions.
        ApiResult<TemplateQuestionsResponse> result = await this._service.GetTemplateQuestionsAsync(templateId);
        return result.ToActionResult();
    }

    /// <summary>
    /// Submit a compliance assessment
    /// </summary>
    [HttpPostAttribute("submit")]
    [RequestSizeLimit(104857600L)]
    [Consumes("multipart/form-data")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)400)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> Submit([FromForm] SubmitComplianceAssessmentRequest request)
    {
        // Handle JSON string serialization from FormData
        // If Answers is null or empty, try to parse from the form field
        if (request.Answers == null || !request.Answers.Any())
        {
            // Reached only when form binding produced a null or empty Answers list; a list that
            // bound normally is never rewritten. If the field is absent or blank, Answers stays as
            // bound and the request still goes to the service.
            if (Request.Form.ContainsKey("Answers"))
            {
                // ToString on the StringValues joins repeated Answers fields with commas into one
                // string.
                string answersJson = Request.Form["Answers"].ToString();
                
                if (!string.IsNullOrWhiteSpace(answersJson))
                {
                    // The quotes are part of the search text, so only a whole JSON string value is
                    // replaced, not the phrase inside longer text. Matching ignores case, e.g.
                    // ["Yes","i don't know"] becomes ["Yes","iDontKnow"].
                    answersJson = answersJson.Replace("\"I Don't Know\"", "\"iDontKnow\"", StringComparison.OrdinalIgnoreCase);

                    // Same whole-value rule: ["N/A","No"] becomes ["notApplicable","No"], and
                    // "n/a" matches too. Both rewrites run before deserialising, so the parser
                    // sees these tokens instead of the display labels.
                    answersJson = answersJson.Replace("\"N/A\"", "\"notApplicable\"", StringComparison.OrdinalIgnoreCase);

                    // Replaces the bound Answers with the list produced by the FromJson extension;
                    // the service then receives this list in place of the empty one.
                    request.Answers = answersJson.FromJson<List<AssessmentAnswerDto>>();
                }
                
            }
        }
        
        // By here Answers holds the normally bound list, the list parsed from the raw field, or
        // the original null or empty value when no usable field existed. Other bound form fields
        // pass through untouched.
        ApiResult result = await this._service.SubmitAssessmentAsync(request);
        return result.ToActionResult();
    }

    /// <summary>
    /// Get assessment report details
    /// </summary>
    [HttpGetAttribute("get-report/{id}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<AssessmentReportResponse>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetReport(Guid id)
    {
        ApiResult<AssessmentReportResponse> result = await this._service.GetAssessmentReportAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Get gap summary for an assessment
    /// </summary>
    [HttpGetAttribute("get-gap-summary/{id}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<ICollection<GapSummaryResponse>>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetGapSummary(Guid id)
    {
        ApiResult<ICollection<GapSummaryResponse>> result = await this._service.GetGapSummaryAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Get remediation list for an assessment
    /// </summary>
    [HttpGetAttribute("get-remediation-list/{id}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<ICollection<RemediationListItemResponse>>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> GetRemediationList(Guid id)
    {
        ApiResult<ICollection<RemediationListItemResponse>> result = await this._service.GetRemediationListAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Mark an assessment as ANNUAL_SRA frequency
    /// </summary>
    [HttpPostAttribute("mark-as-annual-sra/{id}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)400)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> MarkAsAnnualSRA(Guid id)
    {
        // Takes only the route id with no body, and the untyped ApiResult carries no data, so the
        // outcome is conveyed by the result's status alone.
        ApiResult result = await this._service.MarkAsAnnualSRAAsync(id);
        return result.ToActionResult();
    }

    /// <summary>
    /// Export an assessment report as PDF or CSV
    /// </summary>
    [HttpGetAttribute("export-report/{id}")]
    [ProducesResponseType(typeof(FileResult), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> ExportReport(Guid id, [FromQuery] string format = "pdf")
    {
        // The format query value defaults to "pdf" when absent and is passed on as given, so the
        // accepted values and their case handling are up to the service. The service returns the
        // bytes, file name and MIME type together as one tuple.
        ApiResult<(byte[] fileBytes, string fileName, string contentType)> result = await this._service.ExportAssessmentReportAsync(id, format);
        // Failures go through ToActionResult like every other action; only success leaves that
        // path.
        if (!result.IsSuccess)
        {
            return result.ToActionResult();
        }
        (byte[] fileBytes, string fileName, string contentType) exportResult = result.Value!;
        // File with a download name sends the bytes as the body with the service's content type
        // and a Content-Disposition attachment header carrying fileName. Value! only silences the
        // nullable warning and relies on success implying a value is present.
        return File(exportResult.fileBytes, exportResult.contentType, exportResult.fileName);
    }

    /// <summary>
    /// Continue an in-progress assessment
    /// </summary>
    [HttpGetAttribute("continue/{id}")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse<ContinueAssessmentResponse>), (int)200)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)404)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)401)]
    [ProducesResponseType(typeof(PublicApi.Models.ApiResponse), (int)500)]
    public async Task<IActionResult> ContinueAssessment(Guid id)
    {
        // Takes the instance id from the route; which instances can be resumed and what state
        // comes back are decided by the service.
        ApiResult<ContinueAssessmentResponse> result = await this._service.ContinueAssessmentAsync(id);
        return result.ToActionResult();
    }
}
