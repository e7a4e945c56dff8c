/*
 * Serves the compliance assessment screens. It reads library templates, starts numbered instances,
 * records answers with supporting documents, and derives summaries, gap and remediation lists, the
 * annual SRA flag and CSV or PDF exports. Methods that touch instances resolve the signed-in user,
 * map it to the parent account through IExtractParentService and act only on that parent's
 * instances; a vendor submission skips this. Display shows UTC times in the token's timezone and
 * formats. The async public methods catch, log and return their own errors, and each write saves
 * before notifying the dashboard.
 */
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;
using elralin.Application.Responses.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace elralin.Application.Services.ComplianceServices;

/// <summary>
/// Compliance assessments (security risk assessments): the template library, instances started
/// from a template, their answers and what the answers show. A "No" or "I Don't Know" answer is a
/// gap; each gap is a candidate for a remediation, weighted by the question's HHS risk rating.
/// Instances belong to the parent account; templates are one library shared by every account.
/// </summary>
public class ComplianceAssessmentService : IComplianceAssessmentService
{
    /// <summary>
    /// Timezone used by ToLocal when the token carries none.
    /// </summary>
    private const string DefaultTimezone = "America/Los_Angeles";

    private readonly DatabaseContext _context;
    private readonly ICurrentUserProvider _currentUser;
    /// <summary>
    /// Maps a user to the parent account id that owns instances; every ownership check compares
    /// against its result.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    /// <summary>
    /// Source of the caller's timezone and of the date and time formats for every displayed time.
    /// </summary>
    private readonly IJWTService _jwtToken;
    private readonly ITimezoneHelper _timezoneHelper;
    /// <summary>
    /// Stores and lists supporting documents, keyed by answer id.
    /// </summary>
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    /// <summary>
    /// Notified after each saved change to instances or answers.
    /// </summary>
    private readonly IComplianceDashboardRepository _complianceDashboardRepository;
    private readonly ILogger<ComplianceAssessmentService> _logger;

    public ComplianceAssessmentService(
        DatabaseContext context,
        ICurrentUserProvider currentUser,
        IExtractParentService extractParent,
        IJWTService jwtToken,
        ITimezoneHelper timezoneHelper,
        IMediaAttachmentUploadService mediaAttachmentService,
        IComplianceDashboardRepository complianceDashboardRepository,
        ILogger<ComplianceAssessmentService> logger)
    {
        _context = context;
        _currentUser = currentUser;
        _extractParent = extractParent;
        _jwtToken = jwtToken;
        _timezoneHelper = timezoneHelper;
        _mediaAttachmentService = mediaAttachmentService;
        _complianceDashboardRepository = complianceDashboardRepository;
        _logger = logger;
    }

    /// <summary>
    /// A gap is an answer that shows the safeguard is not (known to be) in place.
    /// </summary>
    public static bool IsGap(ComplianceAssessmentAnswerType answer) =>
        answer is ComplianceAssessmentAnswerType.No or ComplianceAssessmentAnswerType.IDontKnow;

    /// <summary>
    /// The remediation weight of a gap follows the question's HHS risk rating.
    /// </summary>
    public static ComplianceRemediationRiskWeight? RiskWeightFor(RiskRatingHHS? rating) => rating switch
    {
        RiskRatingHHS.High => ComplianceRemediationRiskWeight.High,
        RiskRatingHHS.Medium => ComplianceRemediationRiskWeight.Medium,
        RiskRatingHHS.Low => ComplianceRemediationRiskWeight.Low,
        _ => null
    };

    /// <summary>
    /// Loads the Users row for the current user's id. Null means no such row, and every caller
    /// turns that into an Unauthorized result.
    /// </summary>
    private async Task<elralin.Domain.Entities.UserAggregate.User?> GetActiveUserAsync()
    {
        var userInfo = _currentUser.GetCurrentUser();
        return await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
    }

    /// <summary>
    /// Uses DefaultTimezone when the token's timezone is blank; the conversion itself is done by
    /// ITimezoneHelper.
    /// </summary>
    private DateTime ToLocal(DateTime utc)
    {
        var timezone = _jwtToken.ExtractTimezone();
        return _timezoneHelper.ConvertToLocalTime(utc, string.IsNullOrWhiteSpace(timezone) ? DefaultTimezone : timezone);
    }

    /// <summary>
    /// Returns one local moment three ways: date and time together, date alone and time alone.
    /// Blank formats fall back to a month-first date and a 12-hour clock, so 14:05 local shows as
    /// "02:05 PM" in the time part.
    /// </summary>
    private (string DateTime, string Date, string Time) Display(DateTime utc)
    {
        var local = ToLocal(utc);
        var dateFormat = _jwtToken.ExtractDateFormat();
        var timeFormat = _jwtToken.ExtractTimeFormat();
        dateFormat = string.IsNullOrWhiteSpace(dateFormat) ? "MM/dd/yyyy" : dateFormat;
        timeFormat = string.IsNullOrWhiteSpace(timeFormat) ? "hh:mm tt" : timeFormat;
        return (local.ToString(dateFormat + " " + timeFormat), local.ToString(dateFormat), local.ToString(timeFormat));
    }

    /// <summary>
    /// Loads an instance of the signed-in user's account with its template, questions and answers.
    /// </summary>
    private async Task<ComplianceAssessmentInstance?> GetOwnInstanceAsync(Guid instanceId, Guid parentId) =>
        await _context.ComplianceAssessmentInstances
            .Include(i => i.ComplianceAssessmentTemplate)
                .ThenInclude(t => t.Questions)
            .Include(i => i.Answers)
            .Include(i => i.CompletedBy)
            .FirstOrDefaultAsync(i => i.Id == instanceId && i.UserId == parentId && !i.IsDeleted);

    /// <summary>
    /// Gives the non-deleted questions in Index order, or an empty list when the template or its
    /// questions were not loaded. Every per-question view, gap list and export follows this order.
    /// </summary>
    private static List<ComplianceAssessmentQuestion> QuestionsOf(ComplianceAssessmentInstance instance) =>
        instance.ComplianceAssessmentTemplate?.Questions?.Where(q => !q.IsDeleted).OrderBy(q => q.Index).ToList()
        ?? new List<ComplianceAssessmentQuestion>();

    /// <summary>
    /// Gives the first non-deleted answer for the question, or null when there is none or Answers
    /// was not loaded. SubmitAssessmentAsync uses it to update an answer in place rather than add a
    /// second one.
    /// </summary>
    private static ComplianceAssessmentAnswer? AnswerOf(ComplianceAssessmentInstance instance, Guid questionId) =>
        instance.Answers?.Where(a => !a.IsDeleted).FirstOrDefault(a => a.ComplianceAssessmentQuestionId == questionId);

    /// <summary>
    /// Returns null, not an empty list, both for a missing answer and for one without attachments.
    /// Callers await it once per question inside their loops, so a view of n answered questions
    /// makes n lookups one after another.
    /// </summary>
    private async Task<List<string>?> DocumentUrlsAsync(ComplianceAssessmentAnswer? answer)
    {
        if (answer is null)
            return null;
        var attachments = await _mediaAttachmentService.GetAttachmentsForAsync<ComplianceAssessmentAnswer>(answer.Id);
        return attachments != null && attachments.Any() ? attachments.Select(a => a.FilePath).ToList() : null;
    }

    /// <summary>
    /// QuestionCount skips deleted questions and is 0 when Questions was not loaded; createdAt is
    /// the tuple built by Display.
    /// </summary>
    private static ComplianceAssessmentTemplateResponse MapTemplate(ComplianceAssessmentTemplate template,
        (string DateTime, string Date, string Time) createdAt) => new()
    {
        Id = template.Id,
        Name = template.Name,
        Description = template.Description,
        Status = template.Status.ToString(),
        StatusDisplay = template.Status.GetDisplayName(),
        EstimatedMinutes = template.EstimatedMinutes,
        QuestionCount = template.Questions?.Count(q => !q.IsDeleted) ?? 0,
        CreatedAt = createdAt.DateTime,
        CreatedAtDate = createdAt.Date,
        CreatedAtTime = createdAt.Time
    };

    /// <summary>
    /// Returns the whole shared library sorted by name, whatever each template's Status; only
    /// deleted templates are left out.
    /// </summary>
    public async Task<ApiResult<ICollection<ComplianceAssessmentTemplateResponse>>> GetAllComplianceAssessmentsAsync()
    {
        try
        {
            var templates = await _context.ComplianceAssessmentTemplates
                .Include(t => t.Questions)
                .Where(t => !t.IsDeleted)
                .OrderBy(t => t.Name)
                .ToListAsync();

            ICollection<ComplianceAssessmentTemplateResponse> response =
                templates.Select(t => MapTemplate(t, Display(t.CreatedAt))).ToList();
            // Every CreatedAt was formatted with the caller's token timezone and formats.
            return ApiResult<ICollection<ComplianceAssessmentTemplateResponse>>.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<ICollection<ComplianceAssessmentTemplateResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<ComplianceAssessmentTemplateResponse>> GetAssessmentTemplateAsync(Guid templateId)
    {
        try
        {
            var template = await _context.ComplianceAssessmentTemplates
                .Include(t => t.Questions)
                .FirstOrDefaultAsync(t => t.Id == templateId && !t.IsDeleted);
            if (template is null)
                return ApiResult<ComplianceAssessmentTemplateResponse>.ResponseNotFound("Assessment template not found.");

            // A deleted template is reported as not found, the same as an unknown id.
            return ApiResult<ComplianceAssessmentTemplateResponse>.ResponseSuccess(MapTemplate(template, Display(template.CreatedAt)));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<ComplianceAssessmentTemplateResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<TemplateQuestionsResponse>> GetTemplateQuestionsAsync(Guid templateId)
    {
        try
        {
            var template = await _context.ComplianceAssessmentTemplates
                .Include(t => t.Questions)
                .FirstOrDefaultAsync(t => t.Id == templateId && !t.IsDeleted);
            if (template is null)
                return ApiResult<TemplateQuestionsResponse>.ResponseNotFound("Assessment template not found.");

            // Categories keep the order of their first question.
            var categories = template.Questions.Where(q => !q.IsDeleted)
                .OrderBy(q => q.Index)
                .GroupBy(q => q.Category ?? string.Empty)
                .Select(g => new CategoryQuestionsGroup
                {
                    Category = g.Key,
                    Questions = g.Select(q => new TemplateQuestionResponse
                    {
                        Id = q.Id,
                        Question = q.Question,
                        Category = q.Category,
                        HipaaReference = q.HipaaReference,
                        HhsRiskRating = q.HhsRiskRating,
                        CustomRiskRating = q.CustomRiskRating,
                        Index = q.Index
                    }).ToList()
                }).ToList();

            // Groups come from GroupBy over the Index-sorted questions, and a null category falls
            // into the "" group. With question 1 in "A", 2 in "B" and 3 in "A", the result is A
            // holding 1 and 3, then B holding 2.
            return ApiResult<TemplateQuestionsResponse>.ResponseSuccess(new TemplateQuestionsResponse
            {
                TemplateId = template.Id,
                TemplateName = template.Name,
                TemplateDescription = template.Description,
                Categories = categories
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<TemplateQuestionsResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Lists one account's instances of one assessment type, optionally of one template, newest
    /// first. It then filters them by the search text and returns one page with display times.
    /// </summary>
    public async Task<ApiResult<PagedResult<ComplianceAssessmentInstanceResponse>>> GetAssessmentsByTypeAsync(GetAssessmentsByTypeRequest request)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
                return ApiResult<PagedResult<ComplianceAssessmentInstanceResponse>>.ResponseUnauthorized("No active user session.");
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            // Type selects internal (0) or vendor (1) assessments; instances without a type are
            // internal ones.
            var assessmentType = (ComplianceAssessmentType)request.Type;
            // The cast does not check that the request's number names a defined member.
            var query = _context.ComplianceAssessmentInstances
                .Include(i => i.ComplianceAssessmentTemplate)
                .Include(i => i.CompletedBy)
                .Where(i => i.UserId == parentId && !i.IsDeleted
                    && (i.AssessmentType ?? ComplianceAssessmentType.Internal) == assessmentType);

            // Guid.Empty means no template filter.
            if (request.TemplateId != Guid.Empty)
                query = query.Where(i => i.ComplianceAssessmentTemplateId == request.TemplateId);

            // All matching rows are loaded here because the search below compares display names
            // and formatted local times, which exist only in memory. Paging therefore happens
            // after loading.
            var instances = await query.OrderByDescending(i => i.CreatedAt).ToListAsync();

            if (!string.IsNullOrWhiteSpace(request.SearchQuery))
            {
                // Matching is a case-insensitive substring test on the trimmed text. With
                // QueryType CreatedAt, the text is matched against the displayed local time, so
                // "PM" finds afternoon rows under the default format. The fallback case searches
                // id, status, type, completer and template name, but not the date.
                var search = request.SearchQuery.Trim();
                bool Has(string? value) => value != null && value.Contains(search, StringComparison.OrdinalIgnoreCase);
                string CompletedBy(ComplianceAssessmentInstance i) =>
                    i.CompletedBy is null ? string.Empty : $"{i.CompletedBy.FirstName} {i.CompletedBy.LastName}";

                instances = instances.Where(i => request.QueryType switch
                {
                    GetAssessmentsByTypeQueryType.AssessmentId => Has(i.AssessmentId),
                    GetAssessmentsByTypeQueryType.Status => Has(i.Status.GetDisplayName()),
                    GetAssessmentsByTypeQueryType.Type => Has(i.Type.GetDisplayName()),
                    GetAssessmentsByTypeQueryType.CreatedAt => Has(Display(i.CreatedAt).DateTime),
                    GetAssessmentsByTypeQueryType.CompletedBy => Has(CompletedBy(i)),
                    _ => Has(i.AssessmentId) || Has(i.Status.GetDisplayName()) || Has(i.Type.GetDisplayName())
                         || Has(CompletedBy(i)) || Has(i.ComplianceAssessmentTemplate?.Name)
                }).ToList();
            }

            // Pages the already filtered list, so TotalCount counts search matches, not every row
            // of the account.
            var page = await instances.AsQueryable().ToPagedResultAsync(request.PageNumber, request.PageSize);
            // The CreatedAt and CreatedAtDisplay groups carry the same strings. Until the instance
            // is completed, the completion fields are null and CompletedByName is "".
            var items = page.Items.Select(i =>
            {
                var created = Display(i.CreatedAt);
                (string DateTime, string Date, string Time)? completed = i.CompletedAt.HasValue ? Display(i.CompletedAt.Value) : null;
                return new ComplianceAssessmentInstanceResponse
                {
                    Id = i.Id,
                    AssessmentId = i.AssessmentId,
                    TemplateId = i.ComplianceAssessmentTemplateId,
                    TemplateName = i.ComplianceAssessmentTemplate?.Name,
                    Status = i.Status,
                    StatusDisplay = i.Status.GetDisplayName(),
                    Type = i.Type,
                    TypeDisplay = i.Type.GetDisplayName(),
                    CreatedAt = created.DateTime,
                    CreatedAtDate = created.Date,
                    CreatedAtTime = created.Time,
                    CreatedAtDisplay = created.DateTime,
                    CreatedAtDisplayDate = created.Date,
                    CreatedAtDisplayTime = created.Time,
                    CompletedById = i.CompletedById,
                    CompletedByName = i.CompletedBy is null ? "" : $"{i.CompletedBy.FirstName} {i.CompletedBy.LastName}".Trim(),
                    CompletedAt = completed?.DateTime,
                    CompletedAtDate = completed?.Date,
                    CompletedAtTime = completed?.Time,
                    CompletedAtDisplay = completed?.DateTime,
                    CompletedAtDisplayDate = completed?.Date,
                    CompletedAtDisplayTime = completed?.Time
                };
            }).ToList();

            // Rebuilds the page around the mapped items, keeping the count and page numbers
            // computed by the paging step.
            return ApiResult<PagedResult<ComplianceAssessmentInstanceResponse>>.ResponseSuccess(
                new PagedResult<ComplianceAssessmentInstanceResponse>(items, page.TotalCount, page.PageNumber, page.PageSize));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<PagedResult<ComplianceAssessmentInstanceResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<ComplianceAssessmentDetailResponse>> StartNewAssessmentAsync(CreateAssessmentInstanceRequest request)
    {
        try
        {
            // Validation runs before any lookup; invalid input returns BadRequest with the
            // validator's errors.
            await request.ValidateAsync();
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var user = await GetActiveUserAsync();
            if (user is null)
                return ApiResult<ComplianceAssessmentDetailResponse>.ResponseUnauthorized("No active user session.");
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var template = await _context.ComplianceAssessmentTemplates
                .FirstOrDefaultAsync(t => t.Id == request.TemplateId && !t.IsDeleted);
            if (template is null)
                return ApiResult<ComplianceAssessmentDetailResponse>.ResponseNotFound("Assessment template not found.");
            // Only Active templates can be started; any other status is refused with BadRequest.
            if (template.Status != ComplianceAssessmentTemplateStatus.Active)
                return ApiResult<ComplianceAssessmentDetailResponse>.ResponseBadRequest("This assessment template is not available yet.");

            // Assessment ids run ETC-0001, ETC-0002 ... within the account.
            var lastInstance = await _context.ComplianceAssessmentInstances
                .Where(i => !i.IsDeleted && i.UserId == parentId)
                .OrderByDescending(i => i.CreatedAt)
                .FirstOrDefaultAsync();
            // The next number follows the most recently created non-deleted instance of the
            // account, so "ETC-0041" gives 42 and then "ETC-0042". If that id is missing, or does
            // not parse once "ETC-" is removed, numbering starts again at 1. D4 pads to four
            // digits, so 10000 prints in full.
            int assessmentNumber = 1;
            if (lastInstance != null && !string.IsNullOrEmpty(lastInstance.AssessmentId) &&
                int.TryParse(lastInstance.AssessmentId.Replace("ETC-", ""), out int lastNumber))
            {
                assessmentNumber = lastNumber + 1;
            }

            // A new instance starts in progress as an internal, supplemental assessment owned by
            // the parent account. It has no answers until SubmitAssessmentAsync adds them.
            var instance = new ComplianceAssessmentInstance
            {
                AssessmentId = $"ETC-{assessmentNumber:D4}",
                ComplianceAssessmentTemplateId = template.Id,
                Status = ComplianceAssessmentInstanceStatus.InProgress,
                Type = ComplianceAssessmentInstanceType.Supplemental,
                AssessmentType = ComplianceAssessmentType.Internal,
                UserId = parentId,
                CreatedAt = DateTime.UtcNow
            };
            _context.ComplianceAssessmentInstances.Add(instance);
            await _context.SaveChangesAsync();
            // The dashboard is notified only after the row is saved.
            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

            // Reads the new instance back through GetAssessmentInstanceAsync. That call resolves
            // the user again and returns the same detail shape as a direct read.
            return await GetAssessmentInstanceAsync(instance.Id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<ComplianceAssessmentDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Returns the instance with each current template question paired with its answer; unanswered
    /// questions come back with null answer fields.
    /// </summary>
    public async Task<ApiResult<ComplianceAssessmentDetailResponse>> GetAssessmentInstanceAsync(Guid instanceId)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
                return ApiResult<ComplianceAssessmentDetailResponse>.ResponseUnauthorized("No active user session.");
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var instance = await GetOwnInstanceAsync(instanceId, parentId);
            if (instance is null)
                return ApiResult<ComplianceAssessmentDetailResponse>.ResponseNotFound("Assessment not found.");

            var questions = new List<AssessmentQuestionDetailResponse>();
            foreach (var q in QuestionsOf(instance))
            {
                var answer = AnswerOf(instance, q.Id);
                questions.Add(new AssessmentQuestionDetailResponse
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
                    SupportingDocumentUrls = await DocumentUrlsAsync(answer)
                });
            }

            var created = Display(instance.CreatedAt);
            return ApiResult<ComplianceAssessmentDetailResponse>.ResponseSuccess(new ComplianceAssessmentDetailResponse
            {
                Id = instance.Id,
                AssessmentId = instance.AssessmentId,
                TemplateId = instance.ComplianceAssessmentTemplateId,
                TemplateName = instance.ComplianceAssessmentTemplate?.Name,
                TemplateDescription = instance.ComplianceAssessmentTemplate?.Description,
                Status = instance.Status,
                Type = instance.Type,
                CreatedAt = created.DateTime,
                CreatedAtDate = created.Date,
                CreatedAtTime = created.Time,
                Questions = questions
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<ComplianceAssessmentDetailResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    public async Task<ApiResult<ContinueAssessmentResponse>> ContinueAssessmentAsync(Guid instanceId)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
                return ApiResult<ContinueAssessmentResponse>.ResponseUnauthorized("No active user session.");
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var instance = await GetOwnInstanceAsync(instanceId, parentId);
            if (instance is null)
                return ApiResult<ContinueAssessmentResponse>.ResponseNotFound("Assessment not found.");
            // A completed instance cannot be continued, though GetAssessmentInstanceAsync still
            // returns its detail.
            if (instance.Status == ComplianceAssessmentInstanceStatus.Completed)
                return ApiResult<ContinueAssessmentResponse>.ResponseBadRequest("This assessment is already completed.");

            var questionsAndAnswers = new List<CategoryQuestionAnswerResponse>();
            foreach (var q in QuestionsOf(instance))
            {
                var answer = AnswerOf(instance, q.Id);
                questionsAndAnswers.Add(new CategoryQuestionAnswerResponse
                {
                    QuestionId = q.Id,
                    Question = q.Question,
                    Category = q.Category,
                    HipaaReference = q.HipaaReference,
                    HhsRiskRating = q.HhsRiskRating,
                    CustomRiskRating = q.CustomRiskRating,
                    Index = q.Index,
                    Answer = answer?.Answer,
                    AnswerNotes = answer?.Notes,
                    SupportingDocumentUrls = await DocumentUrlsAsync(answer)
                });
            }

            // LastAnsweredCategory is the value SubmitAssessmentAsync last stored, and it is null
            // until one is set.
            return ApiResult<ContinueAssessmentResponse>.ResponseSuccess(new ContinueAssessmentResponse
            {
                InstanceId = instance.Id,
                AssessmentId = instance.AssessmentId,
                LastAnsweredCategory = instance.LastAnsweredCategory,
                LastAnsweredCategoryDisplay = instance.LastAnsweredCategory?.GetDisplayName(),
                QuestionsAndAnswers = questionsAndAnswers
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<ContinueAssessmentResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Saves answers (new or changed) and their documents; with IsCompleted the assessment is
    /// closed. A vendor assessment comes from the public route, where the caller's token was
    /// checked and no user is signed in; any other assessment must belong to the signed-in
    /// user's account.
    /// </summary>
    public async Task<ApiResult> SubmitAssessmentAsync(SubmitComplianceAssessmentRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            // Loaded without an owner filter because a vendor submission has no signed-in user;
            // for other types, ownership is checked just below.
            var instance = await _context.ComplianceAssessmentInstances
                .Include(i => i.ComplianceAssessmentTemplate)
                    .ThenInclude(t => t.Questions)
                .Include(i => i.Answers)
                .FirstOrDefaultAsync(i => i.Id == request.InstanceId && !i.IsDeleted);
            if (instance is null)
                return ApiResult.ResponseNotFound("Assessment not found.");

            var isVendor = instance.AssessmentType == ComplianceAssessmentType.Vendor;
            Guid? completedById = null;
            if (!isVendor)
            {
                var user = await GetActiveUserAsync();
                if (user is null)
                    return ApiResult.ResponseUnauthorized("No active user session.");
                var parentId = await _extractParent.GetParentIdAsync(user.Id);
                // An instance of another account answers NotFound, the same as a missing one.
                if (instance.UserId != parentId)
                    return ApiResult.ResponseNotFound("Assessment not found.");
                // For vendor instances completedById stays null, so a vendor completion records no
                // user.
                completedById = user.Id;
            }

            // This check runs after the ownership check, so a completed instance of another
            // account still reads as not found.
            if (instance.Status == ComplianceAssessmentInstanceStatus.Completed)
                return ApiResult.ResponseBadRequest("This assessment is already completed.");

            // Keyed by the ids of non-deleted questions only, so an answer to a deleted question
            // counts as unknown below.
            var questions = QuestionsOf(instance).ToDictionary(q => q.Id);
            // Any answer to an unknown question rejects the whole request before anything is
            // changed.
            if (request.Answers.Any(a => !questions.ContainsKey(a.QuestionId)))
                return ApiResult.ResponseBadRequest("An answer refers to a question that is not part of this assessment.");

            // New answers are appended to the loaded list so that AnswerOf finds them. If one
            // request holds two answers for the same question, the second updates the row the
            // first created, and both pairs stay in answered.
            instance.Answers ??= new List<ComplianceAssessmentAnswer>();
            var answered = new List<(ComplianceAssessmentAnswer Answer, AssessmentAnswerDto Dto)>();
            foreach (var dto in request.Answers)
            {
                var answer = AnswerOf(instance, dto.QuestionId);
                if (answer is null)
                {
                    answer = new ComplianceAssessmentAnswer
                    {
                        ComplianceAssessmentInstanceId = instance.Id,
                        ComplianceAssessmentQuestionId = dto.QuestionId,
                        CreatedAt = DateTime.UtcNow
                    };
                    _context.ComplianceAssessmentAnswers.Add(answer);
                    instance.Answers.Add(answer);
                }
                else
                {
                    // Only existing answers get UpdatedAt; new ones carry CreatedAt instead.
                    answer.UpdatedAt = DateTime.UtcNow;
                }
                answer.Answer = dto.Answer;
                answer.Notes = dto.Notes;
                answered.Add((answer, dto));
            }

            // The category the user was last answering: as sent, else that of the last answer.
            instance.LastAnsweredCategory = request.LastAnsweredCategory ?? instance.LastAnsweredCategory;
            // Runs only when the request sent no category. The last answer's question category is
            // text, so it is matched to the enum by display name, ignoring case; when no member
            // matches, the stored category is kept.
            if (request.LastAnsweredCategory is null && request.Answers.Any())
            {
                var lastCategory = questions[request.Answers.Last().QuestionId].Category;
                var match = Enum.GetValues<ComplianceAssessmentCategory>()
                    .Where(c => string.Equals(c.GetDisplayName(), lastCategory, StringComparison.OrdinalIgnoreCase))
                    .Select(c => (ComplianceAssessmentCategory?)c).FirstOrDefault();
                instance.LastAnsweredCategory = match ?? instance.LastAnsweredCategory;
            }

            // Completion stamps the time and the user; a vendor instance also gets VendorStatus
            // Completed.
            if (request.IsCompleted)
            {
                instance.Status = ComplianceAssessmentInstanceStatus.Completed;
                instance.CompletedAt = DateTime.UtcNow;
                instance.CompletedById = completedById;
                if (isVendor)
                    instance.VendorStatus = VendorRiskAssessmentStatus.Completed;
            }
            instance.UpdatedAt = DateTime.UtcNow;
            // Answers, category and completion are all written in this one save.
            await _context.SaveChangesAsync();

            // Supporting documents are stored once the answers have their rows.
            foreach (var (answer, dto) in answered)
            {
                // Numbering restarts at 1 for each answer and goes to UploadOrReplaceAsync as the
                // file's index. An upload that throws after the save leaves the answers saved and
                // ends in the catch below.
                var index = 1;
                foreach (var file in dto.SupportingDocuments ?? new List<Microsoft.AspNetCore.Http.IFormFile>())
                {
                    await _mediaAttachmentService.UploadOrReplaceAsync<ComplianceAssessmentAnswer>(
                        answer.Id, "ComplianceAssessments", file, index++);
                }
            }

            // The dashboard is notified after both the save and the uploads.
            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();
            return ApiResult.ResponseSuccess(request.IsCompleted
                ? "Assessment submitted successfully."
                : "Assessment progress saved successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            // This method returns a fixed message instead of the exception text used by the other
            // methods.
            return ApiResult.ResponseServerError("An unexpected error occurred.");
        }
    }

    /// <summary>
    /// Counts the answers of an instance and its gaps by risk rating; a gap without a rating counts
    /// as low risk, so the breakdown always adds up to the gap total.
    /// </summary>
    public static (SummaryMetricsResponse Metrics, GapRiskBreakdownResponse Breakdown, int TotalGaps) Summarize(
        IReadOnlyCollection<ComplianceAssessmentQuestion> questions, IReadOnlyCollection<ComplianceAssessmentAnswer> answers)
    {
        // Counts run over the answers as they are passed; BuildReportAsync removes deleted ones
        // first.
        int Count(ComplianceAssessmentAnswerType type) => answers.Count(a => a.Answer == type);
        // Percentages divide by the number of questions, not answers, so unanswered questions
        // lower every share: 7 Yes out of 30 questions gives 23.33. With no questions, every
        // percentage is 0.
        decimal Percent(int count) => questions.Count == 0 ? 0 : Math.Round(count * 100m / questions.Count, 2);

        var yes = Count(ComplianceAssessmentAnswerType.Yes);
        var no = Count(ComplianceAssessmentAnswerType.No);
        var dontKnow = Count(ComplianceAssessmentAnswerType.IDontKnow);
        var notApplicable = Count(ComplianceAssessmentAnswerType.NotApplicable);

        // A gap whose question is not in the list also counts as Low.
        var ratings = answers.Where(a => IsGap(a.Answer))
            .Select(a => questions.FirstOrDefault(q => q.Id == a.ComplianceAssessmentQuestionId)?.HhsRiskRating ?? RiskRatingHHS.Low)
            .ToList();

        return (new SummaryMetricsResponse
        {
            TotalQuestions = questions.Count,
            CorrectAnswers = yes,
            WrongAnswers = no,
            IDontKnowAnswers = dontKnow,
            NotApplicableAnswers = notApplicable,
            YesPercentage = Percent(yes),
            NoPercentage = Percent(no),
            IDontKnowPercentage = Percent(dontKnow),
            NotApplicablePercentage = Percent(notApplicable)
        }, new GapRiskBreakdownResponse
        {
            HighRiskGaps = ratings.Count(r => r == RiskRatingHHS.High),
            MediumRiskGaps = ratings.Count(r => r == RiskRatingHHS.Medium),
            LowRiskGaps = ratings.Count(r => r == RiskRatingHHS.Low)
        }, ratings.Count);
    }

    /// <summary>
    /// Returns either the instance with a null error, or a null instance with an Unauthorized or
    /// NotFound result. Callers return the error whenever the instance is null.
    /// </summary>
    private async Task<(ComplianceAssessmentInstance? Instance, ApiResult? Error)> LoadOwnInstanceAsync(Guid instanceId)
    {
        var user = await GetActiveUserAsync();
        if (user is null)
            return (null, ApiResult.ResponseUnauthorized("No active user session."));
        var parentId = await _extractParent.GetParentIdAsync(user.Id);
        var instance = await GetOwnInstanceAsync(instanceId, parentId);
        return instance is null ? (null, ApiResult.ResponseNotFound("Assessment not found.")) : (instance, null);
    }

    private async Task<AssessmentReportResponse> BuildReportAsync(ComplianceAssessmentInstance instance)
    {
        // Deleted answers are removed here, before they are counted.
        var answers = instance.Answers?.Where(a => !a.IsDeleted).ToList() ?? new List<ComplianceAssessmentAnswer>();
        var (metrics, breakdown, totalGaps) = Summarize(QuestionsOf(instance), answers);
        // The organisation name is the first Organizations row whose UserId is the instance owner,
        // or null when there is none.
        var organizationName = await _context.Organizations
            .Where(o => o.UserId == instance.UserId)
            .Select(o => o.Name)
            .FirstOrDefaultAsync();
        (string DateTime, string Date, string Time)? completed = instance.CompletedAt.HasValue ? Display(instance.CompletedAt.Value) : null;

        // CompletedAt is returned as the raw UTC value beside its display strings.
        return new AssessmentReportResponse
        {
            Id = instance.Id,
            AssessmentId = instance.AssessmentId,
            OrganizationName = organizationName,
            TemplateName = instance.ComplianceAssessmentTemplate?.Name,
            TemplateVersion = instance.ComplianceAssessmentTemplate?.Version,
            CompletedById = instance.CompletedById,
            CompletedByName = instance.CompletedBy is null ? "" : $"{instance.CompletedBy.FirstName} {instance.CompletedBy.LastName}".Trim(),
            CompletedAt = instance.CompletedAt,
            CompletedAtDisplay = completed?.DateTime,
            CompletedAtDisplayDate = completed?.Date,
            CompletedAtDisplayTime = completed?.Time,
            Type = instance.Type,
            TypeDisplay = instance.Type.GetDisplayName(),
            TotalGapsIdentified = totalGaps,
            SummaryMetrics = metrics,
            GapRiskBreakdown = breakdown
        };
    }

    public async Task<ApiResult<AssessmentReportResponse>> GetAssessmentReportAsync(Guid instanceId)
    {
        try
        {
            var (instance, error) = await LoadOwnInstanceAsync(instanceId);
            if (instance is null)
                return error!;
            return ApiResult<AssessmentReportResponse>.ResponseSuccess(await BuildReportAsync(instance));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<AssessmentReportResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// The gaps of an instance in question order: every "No" and "I Don't Know" answer.
    /// </summary>
    private static List<(ComplianceAssessmentQuestion Question, ComplianceAssessmentAnswer Answer)> GapsOf(ComplianceAssessmentInstance instance) =>
        QuestionsOf(instance)
            .Select(q => (Question: q, Answer: AnswerOf(instance, q.Id)))
            .Where(x => x.Answer != null && IsGap(x.Answer.Answer))
            .Select(x => (x.Question, x.Answer!))
            .ToList();

    /// <summary>
    /// Lists the gaps with their answers, notes and document links. An unanswered question is not a
    /// gap.
    /// </summary>
    public async Task<ApiResult<ICollection<GapSummaryResponse>>> GetGapSummaryAsync(Guid instanceId)
    {
        try
        {
            var (instance, error) = await LoadOwnInstanceAsync(instanceId);
            if (instance is null)
                return error!;

            ICollection<GapSummaryResponse> gaps = new List<GapSummaryResponse>();
            // GapsOf keeps question order, so gaps appear in Index order.
            foreach (var (question, answer) in GapsOf(instance))
            {
                gaps.Add(new GapSummaryResponse
                {
                    QuestionId = question.Id,
                    AnswerId = answer.Id,
                    Question = question.Question,
                    Category = question.Category,
                    HipaaReference = question.HipaaReference,
                    Answer = answer.Answer,
                    AnswerDisplay = answer.Answer.GetDisplayName(),
                    HhsRiskRating = question.HhsRiskRating,
                    RecommendedStandard = question.RecommendedStandard,
                    AnswerNotes = answer.Notes,
                    SupportingDocumentUrls = await DocumentUrlsAsync(answer)
                });
            }
            return ApiResult<ICollection<GapSummaryResponse>>.ResponseSuccess(gaps);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<ICollection<GapSummaryResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Every gap with its remediation weight and, when one was created for that question of this
    /// instance, its remediation.
    /// </summary>
    public async Task<ApiResult<ICollection<RemediationListItemResponse>>> GetRemediationListAsync(Guid instanceId)
    {
        try
        {
            var (instance, error) = await LoadOwnInstanceAsync(instanceId);
            if (instance is null)
                return error!;

            // All remediations of the instance are loaded in one query and matched to gaps in
            // memory.
            var remediations = await _context.ComplianceRemediations
                .Where(r => r.LinkedAssessmentInstanceId == instance.Id && !r.IsDeleted)
                .ToListAsync();

            ICollection<RemediationListItemResponse> items = new List<RemediationListItemResponse>();
            foreach (var (question, answer) in GapsOf(instance))
            {
                // A remediation is matched to a gap by question id; when several match, the first
                // is taken.
                var remediation = remediations.FirstOrDefault(r => r.QuestionId == question.Id);
                // Null for a question without an HHS rating, and the display text is then null
                // too.
                var weight = RiskWeightFor(question.HhsRiskRating);
                items.Add(new RemediationListItemResponse
                {
                    QuestionId = question.Id,
                    AnswerId = answer.Id,
                    InstanceId = instance.Id,
                    Question = question.Question,
                    Category = question.Category,
                    HipaaReference = question.HipaaReference,
                    Answer = answer.Answer,
                    AnswerDisplay = answer.Answer.GetDisplayName(),
                    HhsRiskRating = question.HhsRiskRating,
                    HhsRiskWeight = weight,
                    HhsRiskWeightDisplay = weight?.GetDisplayName(),
                    RecommendedStandard = question.RecommendedStandard,
                    AnswerNotes = answer.Notes,
                    SupportingDocumentUrls = await DocumentUrlsAsync(answer),
                    IsRemediationCreated = remediation != null,
                    RemediationId = remediation?.Id
                });
            }
            return ApiResult<ICollection<RemediationListItemResponse>>.ResponseSuccess(items);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<ICollection<RemediationListItemResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Makes a completed assessment the account's annual SRA; another annual SRA completed in the
    /// same year becomes supplemental.
    /// </summary>
    public async Task<ApiResult> MarkAsAnnualSRAAsync(Guid instanceId)
    {
        try
        {
            var (instance, error) = await LoadOwnInstanceAsync(instanceId);
            if (instance is null)
                return error!;
            // Requires both the Completed status and a completion time.
            if (instance.Status != ComplianceAssessmentInstanceStatus.Completed || instance.CompletedAt is null)
                return ApiResult.ResponseBadRequest("Only a completed assessment can be marked as the annual SRA.");
            // An instance that is already annual gets success without any save or notification.
            if (instance.Type == ComplianceAssessmentInstanceType.Annual)
                return ApiResult.ResponseSuccess("Assessment is already the annual SRA.");

            // The year comes from the stored UTC completion time, so near the turn of the year it
            // can differ from the year the user sees in local time.
            var year = instance.CompletedAt.Value.Year;
            // Every other annual instance of the same account completed in that year is demoted,
            // leaving this one as that year's annual SRA among them.
            var previous = await _context.ComplianceAssessmentInstances
                .Where(i => i.UserId == instance.UserId && i.Id != instance.Id && !i.IsDeleted
                    && i.Type == ComplianceAssessmentInstanceType.Annual
                    && i.CompletedAt != null && i.CompletedAt.Value.Year == year)
                .ToListAsync();
            foreach (var other in previous)
            {
                other.Type = ComplianceAssessmentInstanceType.Supplemental;
                other.UpdatedAt = DateTime.UtcNow;
            }

            instance.Type = ComplianceAssessmentInstanceType.Annual;
            instance.UpdatedAt = DateTime.UtcNow;
            // The demotions and the promotion go out in one save.
            await _context.SaveChangesAsync();
            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();
            return ApiResult.ResponseSuccess("Assessment marked as the annual SRA.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// The report with every question and answer, as "pdf" or "csv".
    /// </summary>
    public async Task<ApiResult<(byte[] Content, string FileName, string ContentType)>> ExportAssessmentReportAsync(Guid instanceId, string format)
    {
        try
        {
            // A null format means PDF; the value is trimmed and lower-cased, so " CSV " is
            // accepted.
            format = (format ?? "pdf").Trim().ToLowerInvariant();
            if (format != "pdf" && format != "csv")
                return ApiResult<(byte[] Content, string FileName, string ContentType)>.ResponseBadRequest("Format must be pdf or csv.");

            var (instance, error) = await LoadOwnInstanceAsync(instanceId);
            if (instance is null)
                return error!;

            var report = await BuildReportAsync(instance);
            // Every question is exported, paired with its answer or with null when unanswered.
            var rows = QuestionsOf(instance).Select(q => (Question: q, Answer: AnswerOf(instance, q.Id))).ToList();
            // The name uses AssessmentId, or the instance Guid when that is null, followed by
            // today's UTC date as yyyyMMdd.
            var baseName = $"Assessment_{instance.AssessmentId ?? instance.Id.ToString()}_Report_{DateTime.UtcNow:yyyyMMdd}";

            // Encoding.UTF8.GetBytes writes no byte-order mark.
            if (format == "csv")
                return ApiResult<(byte[] Content, string FileName, string ContentType)>.ResponseSuccess(
                    (Encoding.UTF8.GetBytes(BuildCsv(report, rows)), baseName + ".csv", "text/csv"));

            return ApiResult<(byte[] Content, string FileName, string ContentType)>.ResponseSuccess(
                (await RenderPdfAsync(BuildHtml(report, rows)), baseName + ".pdf", "application/pdf"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ComplianceAssessmentService: {Message}", ex.Message);
            return ApiResult<(byte[] Content, string FileName, string ContentType)>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Quotes one CSV field and doubles any quotes inside it, so He said "hi" becomes "He said
    /// ""hi""". Null becomes "".
    /// </summary>
    private static string Csv(string? value) => $"\"{(value ?? string.Empty).Replace("\"", "\"\"")}\"";

    /// <summary>
    /// Writes three blocks separated by empty lines: report header, counts, then one line per
    /// question. Numbers go in unquoted and text goes through Csv. The Gap column is "Yes" only for
    /// an answered No or I Don't Know; an unanswered question gets an empty answer and "No".
    /// </summary>
    private static string BuildCsv(AssessmentReportResponse report,
        List<(ComplianceAssessmentQuestion Question, ComplianceAssessmentAnswer? Answer)> rows)
    {
        var m = report.SummaryMetrics;
        var g = report.GapRiskBreakdown;
        var csv = new StringBuilder();
        // The header names line up one for one with the values on the next line.
        csv.AppendLine("Assessment ID,Organization,Template,Version,Type,Completed By,Completed At");
        csv.AppendLine(string.Join(",", Csv(report.AssessmentId), Csv(report.OrganizationName), Csv(report.TemplateName),
            Csv(report.TemplateVersion), Csv(report.TypeDisplay), Csv(report.CompletedByName), Csv(report.CompletedAtDisplay)));
        csv.AppendLine();
        csv.AppendLine("Total Questions,Yes,No,I Don't Know,N/A,Total Gaps,High Risk Gaps,Medium Risk Gaps,Low Risk Gaps");
        csv.AppendLine($"{m.TotalQuestions},{m.CorrectAnswers},{m.WrongAnswers},{m.IDontKnowAnswers},{m.NotApplicableAnswers},{report.TotalGapsIdentified},{g.HighRiskGaps},{g.MediumRiskGaps},{g.LowRiskGaps}");
        csv.AppendLine();
        csv.AppendLine("#,Category,Question,HIPAA Reference,HHS Risk Rating,Answer,Notes,Gap");
        foreach (var (question, answer) in rows)
        {
            csv.AppendLine(string.Join(",", question.Index, Csv(question.Category), Csv(question.Question),
                Csv(question.HipaaReference), Csv(question.HhsRiskRating?.GetDisplayName()),
                Csv(answer?.Answer.GetDisplayName()), Csv(answer?.Notes),
                answer != null && IsGap(answer.Answer) ? "Yes" : "No"));
        }
        return csv.ToString();
    }

    /// <summary>
    /// Builds one HTML page with header, summary and answer tables. Every text value goes through
    /// E, which HTML-encodes it and turns null into "", while counts and percentages are inserted
    /// as they are.
    /// </summary>
    private static string BuildHtml(AssessmentReportResponse report,
        List<(ComplianceAssessmentQuestion Question, ComplianceAssessmentAnswer? Answer)> rows)
    {
        string E(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
        var m = report.SummaryMetrics;
        var g = report.GapRiskBreakdown;
        var html = new StringBuilder();
        html.AppendLine("<!DOCTYPE html><html><head><meta charset='utf-8'><style>body{font-family:Arial,sans-serif;font-size:12px}table{border-collapse:collapse;width:100%;margin-bottom:16px}td,th{border:1px solid #999;padding:4px;text-align:left}th{background:#eee}</style></head><body>");
        html.AppendLine($"<h1>{E(report.TemplateName)} report</h1>");
        html.AppendLine("<table>");
        html.AppendLine($"<tr><th>Assessment ID</th><td>{E(report.AssessmentId)}</td></tr>");
        html.AppendLine($"<tr><th>Organization</th><td>{E(report.OrganizationName)}</td></tr>");
        html.AppendLine($"<tr><th>Version</th><td>{E(report.TemplateVersion)}</td></tr>");
        html.AppendLine($"<tr><th>Type</th><td>{E(report.TypeDisplay)}</td></tr>");
        html.AppendLine($"<tr><th>Completed by</th><td>{E(report.CompletedByName)}</td></tr>");
        html.AppendLine($"<tr><th>Completed at</th><td>{E(report.CompletedAtDisplay)}</td></tr>");
        html.AppendLine("</table>");
        html.AppendLine("<h2>Summary</h2><table><tr><th>Questions</th><th>Yes</th><th>No</th><th>I Don't Know</th><th>N/A</th><th>Gaps</th><th>High</th><th>Medium</th><th>Low</th></tr>");
        // Each count is followed by its percentage from Summarize, so 7 of 30 prints as "7
        // (23.33%)".
        html.AppendLine($"<tr><td>{m.TotalQuestions}</td><td>{m.CorrectAnswers} ({m.YesPercentage}%)</td><td>{m.WrongAnswers} ({m.NoPercentage}%)</td><td>{m.IDontKnowAnswers} ({m.IDontKnowPercentage}%)</td><td>{m.NotApplicableAnswers} ({m.NotApplicablePercentage}%)</td><td>{report.TotalGapsIdentified}</td><td>{g.HighRiskGaps}</td><td>{g.MediumRiskGaps}</td><td>{g.LowRiskGaps}</td></tr></table>");
        html.AppendLine("<h2>Answers</h2><table><tr><th>#</th><th>Category</th><th>Question</th><th>HIPAA reference</th><th>HHS risk</th><th>Answer</th><th>Notes</th></tr>");
        foreach (var (question, answer) in rows)
        {
            html.AppendLine($"<tr><td>{question.Index}</td><td>{E(question.Category)}</td><td>{E(question.Question)}</td><td>{E(question.HipaaReference)}</td><td>{E(question.HhsRiskRating?.GetDisplayName())}</td><td>{E(answer?.Answer.GetDisplayName())}</td><td>{E(answer?.Notes)}</td></tr>");
        }
        html.AppendLine("</table></body></html>");
        return html.ToString();
    }

    /// <summary>
    /// Launches headless Chromium, loads the HTML and prints it to an A4 PDF with margins and
    /// backgrounds.
    /// </summary>
    private static async Task<byte[]> RenderPdfAsync(string html)
    {
        // The executable is the first of these paths that exists; if none does, ExecutablePath is
        // null and PuppeteerSharp's default is used.
        var chromiumPaths = new[] { "/usr/bin/chromium", "/usr/bin/chromium-browser", "/usr/bin/google-chrome", "/usr/bin/google-chrome-stable" };
        var launchOptions = new LaunchOptions
        {
            Headless = true,
            Args = new[] { "--no-sandbox", "--disable-setuid-sandbox" },
            ExecutablePath = chromiumPaths.FirstOrDefault(File.Exists)
        };

        // await using closes the page and then the browser when the method leaves, including when
        // printing throws.
        await using var browser = await Puppeteer.LaunchAsync(launchOptions);
        await using var page = await browser.NewPageAsync();
        await page.SetContentAsync(html);
        return await page.PdfDataAsync(new PdfOptions
        {
            Format = PaperFormat.A4,
            PrintBackground = true,
            MarginOptions = new MarginOptions { Top = "20mm", Right = "15mm", Bottom = "20mm", Left = "15mm" }
        });
    }
}
