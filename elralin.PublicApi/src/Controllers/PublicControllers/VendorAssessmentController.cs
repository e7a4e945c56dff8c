/*
 * Serves an anonymous, vendor-facing API for reading, opening and submitting a vendor compliance
 * assessment, where a signed JWT sent by the caller takes the place of user sign-in. All three
 * routes first run ValidateVendorAssessmentToken to get an assessment instance ID and a service
 * provider ID. They then load the instance only when both IDs match, its type is Vendor and it is
 * not deleted. The read and start routes move a Sent instance to Viewed, save it through the
 * injected DatabaseContext and then raise a user notification. The submit route passes the answers
 * to the compliance assessment service. Any exception becomes a generic 500 response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Services;
using elralin.PublicApi.Extensions;
using elralin.PublicApi.Models;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement.ComplianceAssessment;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;
using System.Text;
using elralin.Application.Interfaces.common;
using elralin.Domain.Entities;

namespace elralin.PublicApi.Controllers.PublicControllers;

/// <summary>
/// AllowAnonymous skips framework authentication for every route here, so access depends on the
/// token check that each action makes itself.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("api/public/vendor-assessment")]
[AllowAnonymous]
public class VendorAssessmentController : ControllerBase
{
    /// <summary>
    /// The context is queried directly and also written to here for the Viewed status change,
    /// separately from the service that handles submission.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IComplianceAssessmentService _complianceAssessmentService;
    private readonly IConfiguration _configuration;
    private readonly IHostEnvironment _env;
    private readonly ITimezoneHelper _timezoneHelper;
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    private readonly ISystemNotificationService _systemNotificationService;

    public VendorAssessmentController(DatabaseContext context, IComplianceAssessmentService complianceAssessmentService, IConfiguration configuration, IHostEnvironment env, ITimezoneHelper timezoneHelper, IMediaAttachmentUploadService mediaAttachmentService, ISystemNotificationService systemNotificationService)
    {
        _context = context;
        _complianceAssessmentService = complianceAssessmentService;
        _configuration = configuration;
        _env = env;
        _timezoneHelper = timezoneHelper;
        _mediaAttachmentService = mediaAttachmentService;
        _systemNotificationService = systemNotificationService;
    }

    /// <summary>
    /// Get vendor assessment details (public route - no auth required)
    /// Token contains both InstanceId and ServiceProviderId
    /// Sets VendorStatus to InProgress when assessment is first opened (token used for first time)
    /// </summary>
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetVendorAssessment([FromQuery] string token)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                return ApiResult.ResponseBadRequest("Token is required.").ToActionResult();
            }
            // Validate token and extract both InstanceId and ServiceProviderId
            var tokenResult = ValidateVendorAssessmentToken(token);
            // Missing JWT settings, a bad signature, expiry, a wrong issuer or audience, and
            // missing or non-GUID claims all end up as this one 401.
            if (!tokenResult.IsValid)
            {
                return ApiResult.ResponseUnauthorized("Invalid or expired token.").ToActionResult();
            }
            var assessmentInstanceId = tokenResult.AssessmentInstanceId;
            var serviceProviderId = tokenResult.ServiceProviderId;
            // Load assessment instance with template and questions, filtered by both InstanceId and ServiceProviderId
            var assessmentInstance = await _context.ComplianceAssessmentInstances
                .Include(i => i.ComplianceAssessmentTemplate)
                    .ThenInclude(t => t.Questions.Where(q => !q.IsDeleted))
                .Include(i => i.Answers)
                    .ThenInclude(a => a.ComplianceAssessmentQuestion)
                .Include(i => i.ServiceProvider)
                .FirstOrDefaultAsync(i =>
                    i.Id == assessmentInstanceId &&
                    i.ServiceProviderId == serviceProviderId &&
                    i.AssessmentType == ComplianceAssessmentType.Vendor &&
                    !i.IsDeleted);
            // A valid token whose ID pair matches no live vendor instance gets a 404, not a 401.
            // An example is a token naming provider A for an instance that provider B owns.
            if (assessmentInstance == null)
            {
                return ApiResult.ResponseNotFound("Assessment not found.").ToActionResult();
            }
            
            // Set VendorStatus to InProgress when assessment is first opened (token used for first time)
            if (assessmentInstance.VendorStatus == VendorRiskAssessmentStatus.Sent)
            {
                // Only Sent moves forward, so later opens find Viewed and neither save again nor
                // notify again.
                assessmentInstance.VendorStatus = VendorRiskAssessmentStatus.Viewed;
                assessmentInstance.UpdatedAt = DateTime.UtcNow;
                // The save comes before the notification, so a notification only follows a stored
                // change. If the save throws, the outer catch returns 500 and no notification is
                // sent.
                await _context.SaveChangesAsync();
                await NotifyRiskAssessmentStatusUpdateAsync(assessmentInstance, "Viewed");
            }
            var template = assessmentInstance.ComplianceAssessmentTemplate;
            // Deleted questions are filtered out again after the filtered include, then sorted by
            // Index, so indexes 3, 1, 2 come back as 1, 2, 3. A null template gives an empty
            // question list rather than an error.
            var questions = template?.Questions?.Where(q => !q.IsDeleted).OrderBy(q => q.Index).ToList() ?? new List<ComplianceAssessmentQuestion>();
            var answers = assessmentInstance.Answers?.ToList() ?? new List<ComplianceAssessmentAnswer>();
            var questionDetails = questions.Select(q =>
            {
                // The first stored answer for the question is used, and an unanswered question
                // yields null Answer and AnswerNotes. This is a linear scan for each question.
                var answer = answers.FirstOrDefault(a => a.ComplianceAssessmentQuestionId == q.Id);
                return new
                {
                    Id = q.Id,
                    Question = q.Question,
                    Category = q.Category,
                    HipaaReference = q.HipaaReference,
                    HhsRiskRating = q.HhsRiskRating,
                    CustomRiskRating = q.CustomRiskRating,
                    Index = q.Index,
                    Answer = answer?.Answer,
                    AnswerNotes = answer?.Notes
                };
            }).ToList();
            // Status here comes from VendorStatus as text, and is null when it is unset. The
            // start-new route reports the instance's Status field instead.
            var response = new
            {
                Id = assessmentInstance.Id,
                AssessmentId = assessmentInstance.AssessmentId,
                TemplateId = assessmentInstance.ComplianceAssessmentTemplateId,
                TemplateName = template?.Name,
                TemplateDescription = template?.Description,
                Status = assessmentInstance.VendorStatus?.ToString(),
                ServiceProviderName = assessmentInstance.ServiceProvider?.Name,
                Questions = questionDetails
            };
            return ApiResult.ResponseSuccess(response).ToActionResult();
        }
        catch (Exception)
        {
            // A generic message is returned so that internal error details are not sent to the caller.
            return ApiResult.ResponseServerError("An unexpected error occurred.").ToActionResult();
        }
    }

    /// <summary>
    /// Token validation result containing both InstanceId and ServiceProviderId
    /// </summary>
    private class TokenValidationResult
    {
        /// <summary>
        /// When IsValid is false, both Guid properties stay Guid.Empty, so callers must check
        /// IsValid before using them.
        /// </summary>
        public bool IsValid { get; set; }
        public Guid AssessmentInstanceId { get; set; }
        public Guid ServiceProviderId { get; set; }
    }

    /// <summary>
    /// Validates JWT token and extracts both AssessmentInstanceId and ServiceProviderId
    /// Token is validated first before using it to fetch data
    /// </summary>
    private TokenValidationResult ValidateVendorAssessmentToken(string token)
    {
        try
        {
            // If the JWT options are missing, or the issuer, audience or secret is blank, every
            // token is rejected without being parsed.
            var jwtOptions = _configuration.GetOptions<elralin.Shared.AppSettings.JwtOptions>();
            if (jwtOptions == null || string.IsNullOrWhiteSpace(jwtOptions.Issuer) ||
                string.IsNullOrWhiteSpace(jwtOptions.Audience) || string.IsNullOrWhiteSpace(jwtOptions.Secret))
            {
                return new TokenValidationResult { IsValid = false };
            }
            var handler = new JwtSecurityTokenHandler();
            // Build lists of accepted issuers and audiences (handle internet name variations)
            var validIssuers = new List<string> { jwtOptions.Issuer };
            var validAudiences = new List<string> { jwtOptions.Audience };
            // Also accept a spelling variation of the internet name
            var altIssuer = jwtOptions.Issuer.Replace("exampleuser", "exampleusr");
            var altAudience = jwtOptions.Audience.Replace("exampleuser", "exampleusr");
            // The guards stop a duplicate entry from being added when the replacement changes
            // nothing.
            if (altIssuer != jwtOptions.Issuer && !validIssuers.Contains(altIssuer))
                validIssuers.Add(altIssuer);
            if (altAudience != jwtOptions.Audience && !validAudiences.Contains(altAudience))
                validAudiences.Add(altAudience);
            // Token is validated first before using it to fetch any data
            var validationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(jwtOptions.Secret)),
                ValidateIssuer = true,
                ValidIssuers = validIssuers,
                ValidateAudience = true,
                ValidAudiences = validAudiences,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero
            };
            // ValidateToken throws on any failed check (signature, issuer, audience, lifetime).
            // Those exceptions fall to the catch below and become an invalid result.
            var principal = handler.ValidateToken(token, validationParameters, out var validatedToken);
            // Extract claims
            var assessmentInstanceIdClaim = principal.Claims.FirstOrDefault(c => c.Type == "AssessmentInstanceId");
            var serviceProviderIdClaim = principal.Claims.FirstOrDefault(c => c.Type == "ServiceProviderId");
            if (assessmentInstanceIdClaim == null || serviceProviderIdClaim == null)
            {
                return new TokenValidationResult { IsValid = false };
            }
            // Both claims must parse as GUIDs. A value such as "abc" fails TryParse, and the whole
            // token is then treated as invalid.
            var assessmentInstanceIdValidated = Guid.TryParse(assessmentInstanceIdClaim.Value, out var assessmentInstanceId);
            var serviceProviderIdValidated = Guid.TryParse(serviceProviderIdClaim.Value, out var serviceProviderId);
            if (!assessmentInstanceIdValidated || !serviceProviderIdValidated)
            {
                return new TokenValidationResult { IsValid = false };
            }
            return new TokenValidationResult
            {
                IsValid = true,
                AssessmentInstanceId = assessmentInstanceId,
                ServiceProviderId = serviceProviderId
            };
        }
        catch
        {
            // Every exception, including ones from reading configuration, is turned into IsValid
            // false, so this method itself never throws.
            return new TokenValidationResult { IsValid = false };
        }
    }

    /// <summary>
    /// Start a vendor assessment by validating token and marking as InProgress
    /// </summary>
    [HttpPost("start-new")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse<ComplianceAssessmentDetailResponse>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> StartVendorAssessment([FromBody] StartVendorAssessmentRequest request)
    {
        try
        {
            // A null body or a blank token is rejected before the request validator runs.
            if (request == null || string.IsNullOrWhiteSpace(request.Token))
            {
                return ApiResult.ResponseBadRequest("Token is required.").ToActionResult();
            }
            // ValidateAsync fills IsValid and ValidationResult, which the check below reads.
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                // Errors are grouped by property name. For example, two errors on Answers and one
                // on Token become {"Answers": [m1, m2], "Token": [m3]} in the 400 body.
                var validationErrors = new Dictionary<string, List<string>>();
                foreach (var error in request.ValidationResult.Errors)
                {
                    if (!validationErrors.TryGetValue(error.PropertyName, out var errorList))
                    {
                        errorList = new List<string>();
                        validationErrors[error.PropertyName] = errorList;
                    }
                    errorList.Add(error.ErrorMessage);
                }
                return BadRequest(ApiResponse.ResponseBadRequest(validationErrors));
            }
            // Validate token and extract both InstanceId and ServiceProviderId
            var tokenResult = ValidateVendorAssessmentToken(request.Token);
            if (!tokenResult.IsValid)
            {
                return ApiResult.ResponseUnauthorized("Invalid or expired token.").ToActionResult();
            }
            // From here the flow matches the GET route, but it returns a typed detail response
            // that includes attachment paths and creation times.
            var assessmentInstanceId = tokenResult.AssessmentInstanceId;
            var serviceProviderId = tokenResult.ServiceProviderId;
            // Verify assessment instance exists
            var assessmentInstance = await _context.ComplianceAssessmentInstances
                .Include(i => i.ComplianceAssessmentTemplate)
                    .ThenInclude(t => t.Questions.Where(q => !q.IsDeleted))
                .Include(i => i.Answers)
                    .ThenInclude(a => a.ComplianceAssessmentQuestion)
                .FirstOrDefaultAsync(i =>
                    i.Id == assessmentInstanceId &&
                    i.ServiceProviderId == serviceProviderId &&
                    i.AssessmentType == ComplianceAssessmentType.Vendor &&
                    !i.IsDeleted);
            if (assessmentInstance == null)
            {
                return ApiResult.ResponseNotFound("Assessment not found.").ToActionResult();
            }
            // Mark as InProgress (in-progress period has started)
            if (assessmentInstance.VendorStatus == VendorRiskAssessmentStatus.Sent)
            {
                // This is the same first-open step as the GET route: Sent becomes Viewed, is
                // saved, and then a notification follows.
                assessmentInstance.VendorStatus = VendorRiskAssessmentStatus.Viewed;
                assessmentInstance.UpdatedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();
                await NotifyRiskAssessmentStatusUpdateAsync(assessmentInstance, "Viewed");
            }
            var template = assessmentInstance.ComplianceAssessmentTemplate;
            // A missing template gives a 404 here, but only after any Sent-to-Viewed change above
            // has already been saved.
            if (template == null)
            {
                return ApiResult.ResponseNotFound("Assessment template not found.").ToActionResult();
            }
            var questions = template.Questions?.Where(q => !q.IsDeleted).OrderBy(q => q.Index).ToList() ?? new List<ComplianceAssessmentQuestion>();
            var answers = assessmentInstance.Answers?.ToList() ?? new List<ComplianceAssessmentAnswer>();
            var questionDetails = new List<AssessmentQuestionDetailResponse>();
            foreach (var q in questions)
            {
                var answer = answers.FirstOrDefault(a => a.ComplianceAssessmentQuestionId == q.Id);
                var supportingDocumentUrls = new List<string>();
                if (answer != null)
                {
                    // Attachments are looked up once for each answered question, so the number of
                    // queries grows with the number of answers. Only each attachment's FilePath is
                    // returned.
                    var attachments = await _mediaAttachmentService.GetAttachmentsForAsync<ComplianceAssessmentAnswer>(answer.Id);
                    if (attachments != null && attachments.Any())
                    {
                        supportingDocumentUrls = attachments.Select(a => a.FilePath).ToList();
                    }
                }
                // An empty path list is sent as null rather than as an empty array.
                questionDetails.Add(new AssessmentQuestionDetailResponse
                {
                    Id = q.Id,
                    Question = q.Question,
                    Category = q.Category,
                    HipaaReference = q.HipaaReference,
                    HhsRiskRating = q.HhsRiskRating,
                    CustomRiskRating = q.CustomRiskRating,
                    Index = q.Index,
                    Answer = answer?.Answer,
                    AnswerNotes = answer?.Notes,
                    SupportingDocumentUrls = supportingDocumentUrls.Any() ? supportingDocumentUrls : null
                });
            }
            // CreatedAt is converted to the America/Los_Angeles zone before formatting, so all
            // three date fields below show that zone's local time.
            var createdAtLocal = _timezoneHelper.ConvertToLocalTime(assessmentInstance.CreatedAt, "America/Los_Angeles");
            var response = new ComplianceAssessmentDetailResponse
            {
                Id = assessmentInstance.Id,
                AssessmentId = assessmentInstance.AssessmentId,
                TemplateId = template.Id,
                TemplateName = template.Name,
                TemplateDescription = template.Description,
                Status = assessmentInstance.Status,
                Type = assessmentInstance.Type,
                CreatedAt = createdAtLocal.ToString("MM/dd/yyyy hh:mm tt"),
                CreatedAtDate = createdAtLocal.ToString("MM/dd/yyyy"),
                CreatedAtTime = createdAtLocal.ToString("hh:mm tt"),
                Questions = questionDetails
            };
            return ApiResult.ResponseSuccess(response).ToActionResult();
        }
        catch (Exception)
        {
            return ApiResult.ResponseServerError("An unexpected error occurred.").ToActionResult();
        }
    }

    /// <summary>
    /// Submit vendor assessment (public route - no auth required)
    /// Token contains both InstanceId and ServiceProviderId
    /// </summary>
    [HttpPost("submit")]
    [Consumes("application/json")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> SubmitVendorAssessment([FromBody] SubmitVendorAssessmentRequest request)
    {
        try
        {
            // A null body or a blank token is rejected with one combined message before
            // validation.
            if (request == null || string.IsNullOrWhiteSpace(request.Token))
            {
                return ApiResult.ResponseBadRequest("Token and request are required.").ToActionResult();
            }
            await request.ValidateAsync();
            if (!request.IsValid)
            {
                var validationErrors = new Dictionary<string, List<string>>();
                foreach (var error in request.ValidationResult.Errors)
                {
                    if (!validationErrors.TryGetValue(error.PropertyName, out var errorList))
                    {
                        errorList = new List<string>();
                        validationErrors[error.PropertyName] = errorList;
                    }
                    errorList.Add(error.ErrorMessage);
                }
                return BadRequest(ApiResponse.ResponseBadRequest(validationErrors));
            }
            // Validate token and extract both InstanceId and ServiceProviderId
            var tokenResult = ValidateVendorAssessmentToken(request.Token);
            if (!tokenResult.IsValid)
            {
                return ApiResult.ResponseUnauthorized("Invalid or expired token.").ToActionResult();
            }
            var assessmentInstanceId = tokenResult.AssessmentInstanceId;
            var serviceProviderId = tokenResult.ServiceProviderId;
            // Ensure request's InstanceId matches token's InstanceId
            if (request.InstanceId != assessmentInstanceId)
            {
                return ApiResult.ResponseBadRequest("Token does not match the provided instance ID.").ToActionResult();
            }
            // Verify both InstanceId and ServiceProviderId from token
            var assessmentInstance = await _context.ComplianceAssessmentInstances
                .FirstOrDefaultAsync(i =>
                    i.Id == assessmentInstanceId &&
                    i.ServiceProviderId == serviceProviderId &&
                    i.AssessmentType == ComplianceAssessmentType.Vendor &&
                    !i.IsDeleted);
            if (assessmentInstance == null)
            {
                return ApiResult.ResponseNotFound("Assessment not found.").ToActionResult();
            }
            // Map to SubmitComplianceAssessmentRequest
            var submitRequest = new SubmitComplianceAssessmentRequest
            {
                InstanceId = request.InstanceId,
                Answers = request.Answers,
                IsCompleted = request.IsCompleted
            };
            var response = await _complianceAssessmentService.SubmitAssessmentAsync(submitRequest);
            return response.ToActionResult();
        }
        catch (Exception)
        {
            return ApiResult.ResponseServerError("An unexpected error occurred.").ToActionResult();
        }
    }

    /// <summary>
    /// Sends the owning user an in-app notification about a vendor assessment status change. Any
    /// failure is swallowed, so the change that was already saved still produces a normal response.
    /// </summary>
    private async Task NotifyRiskAssessmentStatusUpdateAsync(
        ComplianceAssessmentInstance instance,
        string statusDescription)
    {
        try
        {
            // An instance with no owning user (Guid.Empty) gets no notification.
            if (instance.UserId == Guid.Empty)
                return;
            // The template name is used when the template was loaded with the instance, otherwise
            // the fallback "Risk Assessment".
            var assessmentName = instance.ComplianceAssessmentTemplate?.Name ?? "Risk Assessment";

            await _systemNotificationService.CreateNotificationAsync(new CreateSystemNotificationRequest
            {
                UserId = instance.UserId,
                NotificationType = SystemNotificationTypeEnum.RiskAssessmentStatusUpdate,
                Module = NotificationModuleEnum.RiskAssessments,
                Audience = NotificationAudienceEnum.User,
                Title = "Risk assessment status updated",
                Description = $"Vendor risk assessment \"{assessmentName}\" has been {statusDescription.ToLowerInvariant()}.",
                Priority = NotificationPriorityEnum.Medium,
                TriggeringEvent = "VendorAssessmentStatusUpdate",
                AssociatedItemType = "Risk Assessment",
                AssociatedItemId = instance.Id,
                AssociatedItemTitle = assessmentName,
                Labels = new List<string> { "Risk Assessment", "Vendor", statusDescription }
            });
        }
        catch
        {
            // ignore notification failures
        }
    }
}
