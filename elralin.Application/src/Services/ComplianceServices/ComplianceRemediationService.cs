/*
 * Manages remediation items that track fixes for gaps found in compliance assessments: creating
 * them from a question in an assessment instance, listing and fetching them, updating them with
 * assignments and evidence, and building a pre-filled draft from an answered question. Each public
 * method first resolves the signed-in user and then their parent id, and that parent id is the
 * owner key that every read and write is filtered by, so callers only ever see rows owned by the
 * same parent. Writes are followed by system notifications and a compliance dashboard refresh.
 * Every public method catches all exceptions and returns a server-error result carrying the inner
 * exception's message when one exists, else the outer one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentEmail.Core;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Requests.ComplianceManagement.ComplianceAssessment;
using elralin.Application.Responses.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.RelationshipEntitiesAggregate;
using elralin.Domain.Interfaces;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices;

public class ComplianceRemediationService : IComplianceRemediationService, IAppService
{
    private readonly ICurrentUserProvider _currentUser;
    private readonly DatabaseContext _context;
    private readonly IDateTimeService _dateTimeService;
    private readonly IJWTService _jwtToken;
    private readonly ITimezoneHelper _timezoneHelper;
    /// <summary>
    /// Decides which status changes are allowed; UpdateRemediationAsync asks it only when the
    /// status actually changes.
    /// </summary>
    private readonly IRemediationStatusTransitionService _statusTransitionService;
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    /// <summary>
    /// Maps a user id to the parent id that owns the compliance data all queries here are scoped
    /// to.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    private readonly ISystemNotificationService _systemNotificationService;
    /// <summary>
    /// Called after each successful create or update so dashboards can refresh their figures.
    /// </summary>
    private readonly IComplianceDashboardRepository _complianceDashboardRepository;
    private readonly ILogger<ComplianceRemediationService> _logger;
    /// <summary>
    /// Supplies the HTML mail template that UpdateRemediationAsync fills in for newly assigned
    /// users.
    /// </summary>
    private readonly IEmailTemplateLoader _templateLoader;
    /// <summary>
    /// Configuration and host environment together choose which front-end base URL goes into
    /// assignment mails.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly IHostEnvironment _env;
    /// <summary>
    /// All collaborators arrive through dependency injection and are stored unchanged; nothing is
    /// called here.
    /// </summary>
    public ComplianceRemediationService(
        ICurrentUserProvider currentUser,
        DatabaseContext context,
        IDateTimeService dateTimeService,
        IJWTService jwtToken,
        ITimezoneHelper timezoneHelper,
        IRemediationStatusTransitionService statusTransitionService,
        IMediaAttachmentUploadService mediaAttachmentService,
        IExtractParentService extractParent,
        ISystemNotificationService systemNotificationService,
        IComplianceDashboardRepository complianceDashboardRepository,
        ILogger<ComplianceRemediationService> logger,
        IEmailTemplateLoader templateLoader , IHostEnvironment env , IConfiguration configuration)
    {
        _currentUser = currentUser;
        _context = context;
        _dateTimeService = dateTimeService;
        _jwtToken = jwtToken;
        _timezoneHelper = timezoneHelper;
        _statusTransitionService = statusTransitionService;
        _mediaAttachmentService = mediaAttachmentService;
        _extractParent = extractParent;
        _systemNotificationService = systemNotificationService;
        _complianceDashboardRepository = complianceDashboardRepository;
        _logger = logger;
        _templateLoader = templateLoader;
        _env = env;
        _configuration = configuration;
    }
    /// <summary>
    /// Reads the caller's id from the current-user provider and loads that user row; returns null
    /// when no row has the id, which every public method turns into an unauthorized result.
    /// </summary>
    private async Task<elralin.Domain.Entities.UserAggregate.User?> GetActiveUserAsync()
    {
        var userInfo = _currentUser.GetCurrentUser();
        var user = await _context.Users
            .FirstOrDefaultAsync(u => u.Id == userInfo.Id);
        return user;
    }

    /// <summary>
    /// Thin wrapper so each public method gets the owning parent id the same way; the result
    /// becomes both the filter for reads and the owner stored on new rows.
    /// </summary>
    private async Task<Guid> GetParentIdAsync(Guid userId)
    {
        var result = await _extractParent.GetParentIdAsync(userId);
       return result;
    }

    public async Task<ApiResult<ComplianceRemediationResponse>> CreateRemediationItemAsync(
        CreateRemediationRequest request)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return ApiResult<ComplianceRemediationResponse>.ResponseUnauthorized("No active user session.");
            }

            // The parent id, not the caller's own id, is the owner key: the instance must belong
            // to it and the new remediation is stored under it.
            var parentId = await GetParentIdAsync(user.Id);

            // Verify the instance exists
            var instance = await _context.ComplianceAssessmentInstances
                .Include(i => i.ComplianceAssessmentTemplate)
                .FirstOrDefaultAsync(i => i.Id == request.InstanceId && i.UserId == parentId && !i.IsDeleted);

            // An instance that exists but belongs to another parent, or is soft-deleted, gives the
            // same not-found result as a missing one.
            if (instance is null)
            {
                return ApiResult<ComplianceRemediationResponse>.ResponseNotFound("Assessment instance not found.");
            }

            // Verify the question exists
            var question = await _context.ComplianceAssessmentQuestions
                .FirstOrDefaultAsync(q => q.Id == request.QuestionId && !q.IsDeleted);

            if (question is null)
            {
                return ApiResult<ComplianceRemediationResponse>.ResponseNotFound("Question not found.");
            }

            // Check if remediation already exists for this question in this instance
            var existingRemediation = await _context.ComplianceRemediations
                .FirstOrDefaultAsync(r => 
                    r.QuestionId == request.QuestionId && 
                    r.LinkedAssessmentInstanceId == request.InstanceId && 
                    !r.IsDeleted);

            if (existingRemediation is not null)
            {
                return ApiResult<ComplianceRemediationResponse>
                    .ResponseBadRequest($"A remediation item already exists for this question. View existing remediation: {existingRemediation.Id}");
            }

            // Get source assessment name (e.g., "HIPAA SRA 2024")
            var sourceYear = instance.CompletedAt?.Year ?? instance.CreatedAt.Year;
            var sourceAssessment = $"HIPAA SRA {sourceYear}";

            // Create remediation linked to question
            var remediation = new ComplianceRemediation
            {
                Title = request.Title,
                Description = request.Description,
                Category = request.Category,
                Status = ComplianceRemediationStatus.Open,
                HhsRiskWeight = request.HhsRiskWeight ?? (question.HhsRiskRating.HasValue 
                    ? Enum.Parse<ComplianceRemediationRiskWeight>(question.HhsRiskRating.Value.ToString()) 
                    : null),
                LinkedAssessmentInstanceId = request.InstanceId,
                QuestionId = request.QuestionId,
                SourceAssessment = sourceAssessment,
                UserId = parentId,
                CreatedAt = DateTime.UtcNow
            };

            // Saving before the notification and dashboard refresh means the row is stored before
            // anything else refers to its id; a failure in those later calls still returns an
            // error even though the row was saved.
            _context.ComplianceRemediations.Add(remediation);
            await _context.SaveChangesAsync();

            // NOTIFICATION: Notify user that remediation was created
            await _systemNotificationService.CreateNotificationAsync(new Interfaces.CreateSystemNotificationRequest
            {
                UserId = parentId,
                NotificationType = SystemNotificationTypeEnum.RemediationCreated,
                Module = NotificationModuleEnum.RiskAssessments,
                Audience = NotificationAudienceEnum.User,
                Title = "Remediation created for gap",
                Description = $"Remediation \"{remediation.Title}\" has been created for assessment.",
                Priority = NotificationPriorityEnum.Medium,
                TriggeringEvent = "RemediationCreated",
                AssociatedItemType = "Remediation",
                AssociatedItemId = remediation.Id,
                AssociatedItemTitle = remediation.Title,
                Labels = new List<string> { "Remediation", "Compliance" }
            });

            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

            // The response is built from the in-memory entity, so its assignment lists come back
            // null and only evidence already attached to this id is listed.
            return ApiResult<ComplianceRemediationResponse>.ResponseSuccess(
                await MapToResponseAsync(remediation),
                "Compliance remediation created successfully.");
        }
        catch (Exception exception)
        {
            // Returning the inner message surfaces the database error text when SaveChanges wraps
            // one.
            return ApiResult<ComplianceRemediationResponse>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
        }
    }

    public async Task<ApiResult<PagedResult<ComplianceRemediationResponse>>> GetAllRemediationsAsync(
        GetRemediationsRequest request)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return ApiResult<PagedResult<ComplianceRemediationResponse>>.ResponseUnauthorized(
                    "No active user session.");
            }

            var parentId = await GetParentIdAsync(user.Id);

            // First, fetch all remediations for the parent user
            var query = _context.ComplianceRemediations
                .Include(r => r.LinkedAssessmentInstance)
                .Include(r => r.UserRemediations)
                    .ThenInclude(ur => ur.User)
                .Include(r => r.TeamRemediations)
                    .ThenInclude(tr => tr.Team)
                .Include(r => r.DepartmentRemediations)
                    .ThenInclude(dr => dr.Department)
                .Include(r => r.LocationRemediations)
                    .ThenInclude(lr => lr.Location)
                .Where(r => !r.IsDeleted && r.UserId == parentId);

            // Apply additional filters
            if (request.Category.HasValue)
            {
                // Enum values are compared as integers, so the request's enum and the entity's
                // enum must use matching numeric values.
                query = query.Where(r => (int)r.Category == (int)request.Category.Value);
            }

            if (request.Status.HasValue)
            {
                query = query.Where(r => (int)r.Status == (int)request.Status.Value);
            }

            if (request.RiskWeight.HasValue)
            {
                // Only rows whose risk weight equals the requested one match; rows with no risk
                // weight never match this filter.
                query = query.Where(r => (int?)r.HhsRiskWeight == (int?)request.RiskWeight.Value);
            }

            if (request.SourceAssessmentId.HasValue)
            {
                query = query.Where(r => r.LinkedAssessmentInstanceId == request.SourceAssessmentId.Value);
            }

            // Apply search query filters
            if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetRemediationsQueryType.All)
            {
                switch (request.QueryType)
                {
                    case GetRemediationsQueryType.Title:
                        query = query.Where(r => r.Title.Contains(request.SearchQuery));
                        break;
                    case GetRemediationsQueryType.Category:
                        // Category and status search matches text inside the enum name, so the
                        // search "Tech" matches a Technical category.
                        query = query.Where(r => r.Category.ToString().Contains(request.SearchQuery));
                        break;
                    case GetRemediationsQueryType.Status:
                        query = query.Where(r => r.Status.ToString().Contains(request.SearchQuery));
                        break;
                    case GetRemediationsQueryType.AssignedTo:
                        // A row matches when any assigned user's "First Last" name, or any
                        // assigned team, department or location name, contains the text; a search
                        // for "n Sm" matches a user named John Smith.
                        query = query.Where(r => 
                            (r.UserRemediations != null && r.UserRemediations.Any(ur => ur.User != null && (ur.User.FirstName + " " + ur.User.LastName).Contains(request.SearchQuery))) ||
                            (r.TeamRemediations != null && r.TeamRemediations.Any(tr => tr.Team != null && tr.Team.Name.Contains(request.SearchQuery))) ||
                            (r.DepartmentRemediations != null && r.DepartmentRemediations.Any(dr => dr.Department != null && dr.Department.Name.Contains(request.SearchQuery))) ||
                            (r.LocationRemediations != null && r.LocationRemediations.Any(lr => lr.Location != null && lr.Location.Name.Contains(request.SearchQuery))));
                        break;
                }
            }

            // Counted after all filters but before paging, so TotalCount is the size of the whole
            // filtered set, not of the page.
            var totalCount = await query.CountAsync();

            var items = await query
                .OrderByDescending(r => 
                    r.HhsRiskWeight == ComplianceRemediationRiskWeight.High ? 3 : 
                    r.HhsRiskWeight == ComplianceRemediationRiskWeight.Medium ? 2 : 
                    r.HhsRiskWeight == ComplianceRemediationRiskWeight.Low ? 1 : 0)
                .ThenBy(r => (int)r.Status == 0 ? 1 : (int)r.Status == 1 ? 2 : (int)r.Status == 2 ? 3 : (int)r.Status == 3 ? 4 : 5)
                .ThenBy(r => r.DueDate ?? DateTime.MaxValue)
                .Skip(request.PageNumber * request.PageSize)
                .Take(request.PageSize)
                .ToListAsync();

            var responses = new List<ComplianceRemediationResponse>();
            // Mapping is awaited one item at a time because each mapping makes its own attachment
            // lookup through the shared services.
            foreach (var item in items)
            {
                responses.Add(await MapToResponseAsync(item));
            }

            return ApiResult<PagedResult<ComplianceRemediationResponse>>.ResponseSuccess(
                new PagedResult<ComplianceRemediationResponse>(
                    responses,
                    totalCount,
                    request.PageNumber,
                    request.PageSize));
        }
        catch (Exception exception)
        {
            return ApiResult<PagedResult<ComplianceRemediationResponse>>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
        }
    }

    public async Task<ApiResult<ComplianceRemediationResponse>> GetRemediationByIdAsync(Guid id)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return ApiResult<ComplianceRemediationResponse>.ResponseUnauthorized("No active user session.");
            }

            var parentId = await GetParentIdAsync(user.Id);

            // A remediation owned by another parent, or soft-deleted, gives the same not-found
            // result as a missing id.
            var remediation = await _context.ComplianceRemediations
                .Include(r => r.LinkedAssessmentInstance)
                .Include(r => r.UserRemediations)
                .Include(r => r.TeamRemediations)
                .Include(r => r.DepartmentRemediations)
                .Include(r => r.LocationRemediations)
                .FirstOrDefaultAsync(r => r.Id == id && !r.IsDeleted && r.UserId == parentId);

            if (remediation is null)
            {
                return ApiResult<ComplianceRemediationResponse>.ResponseNotFound("Remediation not found.");
            }

            return ApiResult<ComplianceRemediationResponse>.ResponseSuccess(
                await MapToResponseAsync(remediation));
        }
        catch (Exception exception)
        {
            return ApiResult<ComplianceRemediationResponse>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
        }
    }

    public async Task<ApiResult> UpdateRemediationAsync(UpdateRemediationRequest request)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
            {
                return ApiResult.ResponseUnauthorized("No active user session.");
            }

            var parentId = await GetParentIdAsync(user.Id);

            // The owner check runs before field validation, so an unknown id gives not found even
            // when the title is blank.
            var remediation = await _context.ComplianceRemediations
                .Include(r => r.UserRemediations)
                .Include(r => r.TeamRemediations)
                .Include(r => r.DepartmentRemediations)
                .Include(r => r.LocationRemediations)
                .FirstOrDefaultAsync(r => r.Id == request.Id && !r.IsDeleted && r.UserId == parentId);

            if (remediation is null)
            {
                return ApiResult.ResponseNotFound("Remediation not found.");
            }

            if (string.IsNullOrWhiteSpace(request.Title))
            {
                return ApiResult.ResponseBadRequest("Title is required.");
            }

            if (string.IsNullOrWhiteSpace(request.Description))
            {
                return ApiResult.ResponseBadRequest("Description is required.");
            }

            // Validate status transition
            var oldStatus = remediation.Status;
            // The transition service is consulted only when the status changes; sending the
            // current status again always passes.
            if (oldStatus != request.Status)
            {
                try
                {
                    // Rejection comes back as an InvalidRemediationStatusTransitionException,
                    // which is logged and turned into a bad-request result carrying its message;
                    // any other exception falls to the outer catch.
                    _statusTransitionService.ValidateTransition(oldStatus, request.Status);
                }
                catch (InvalidRemediationStatusTransitionException ex)
                {
                    _logger.LogWarning(ex,
                        "Invalid remediation status transition from {OldStatus} to {NewStatus}: {Message}",
                        oldStatus, request.Status, ex.Message);

                    return ApiResult.ResponseBadRequest(ex.Message);
                }
            }

            // Every field is overwritten from the request, so a null DueDate, Notes or
            // HhsRiskWeight in the request clears the stored value.
            remediation.Title = request.Title;
            remediation.Description = request.Description;
            remediation.Category = request.Category;
            remediation.Status = request.Status;
            remediation.HhsRiskWeight = request.HhsRiskWeight;
            remediation.DueDate = request.DueDate;
            remediation.Notes = request.Notes;

            // Filled later only when the remediation ends up Completed with no evidence; it is
            // appended to the success message.
            string notes = null;
            // =======================
            // SECTION: Remove old relationships
            // =======================
            var oldUserRemediations = _context.UserRemediations
                .Where(ur => ur.RemediationId == remediation.Id)
                .ToList();

            _context.UserRemediations.RemoveRange(oldUserRemediations);

            var oldTeamRemediations = _context.TeamRemediations
                .Where(tr => tr.RemediationId == remediation.Id)
                .ToList();

            _context.TeamRemediations.RemoveRange(oldTeamRemediations);

            // Old remediations for departments
            var oldDepartmentRemediations = _context.DepartmentRemediations
                .Where(dr => dr.RemediationId == remediation.Id)
                .ToList();

            _context.DepartmentRemediations.RemoveRange(oldDepartmentRemediations);

            var oldLocationRemediations = _context.LocationRemediations
                .Where(lr => lr.RemediationId == remediation.Id)
                .ToList();

            _context.LocationRemediations.RemoveRange(oldLocationRemediations);

            // =======================
            // Save direct assignments
            // =======================
            if (request.UserIds != null && request.UserIds.Any())
            {
                foreach (var userId in request.UserIds)
                {
                    var u = new UserRemediation
                    {
                        RemediationId = remediation.Id,
                        UserId = userId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.UserRemediations.Add(u);
                }
            }

            if (request.TeamIds != null && request.TeamIds.Any())
            {
                foreach (var teamId in request.TeamIds)
                {
                    var t = new TeamRemediation
                    {
                        RemediationId = remediation.Id,
                        TeamId = teamId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.TeamRemediations.Add(t);
                }
            }

            if (request.DepartmentIds != null && request.DepartmentIds.Any())
            {
                foreach (var departmentId in request.DepartmentIds)
                {
                    var d = new DepartmentRemediation
                    {
                        RemediationId = remediation.Id,
                        DepartmentId = departmentId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.DepartmentRemediations.Add(d);
                }
            }

            if (request.LocationIds != null && request.LocationIds.Any())
            {
                foreach (var locationId in request.LocationIds)
                {
                    var l = new LocationRemediation
                    {
                        RemediationId = remediation.Id,
                        LocationId = locationId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _context.LocationRemediations.Add(l);
                }
            }

            // =======================
            // Build notification recipients
            // =======================
            // Only the users, teams, departments and locations that this update adds are notified;
            // the ones that were already assigned had their mail when they were added.
            var notificationRecipients = (IList<Guid>)(request.UserIds?.Except(oldUserRemediations.Select(ur => ur.UserId)).ToList() ?? new List<Guid>());

            if (request.TeamIds != null && request.TeamIds.Any())
            {
                // Teams already linked before this update are excluded by id, so keeping a team
                // assigned notifies nobody from it.
                var teamUserIds = await _context.Teams
                    .Include(x => x.TeamUsers)
                    .Where(tm => request.TeamIds.Contains(tm.Id) && !oldTeamRemediations.Select(tr => tr.TeamId).Contains(tm.Id))
                    .SelectMany(tm => tm.TeamUsers.Select(tu => tu.UserId))
                    .Distinct()
                    .ToListAsync();

                notificationRecipients.AddRange(teamUserIds);
            }

            if (request.DepartmentIds != null && request.DepartmentIds.Any())
            {
                var deptUserIds = await _context.Departments
                    .Include(x => x.UserDepartments)
                    .Where(du => request.DepartmentIds.Contains(du.Id) && !oldDepartmentRemediations.Select(dr => dr.DepartmentId).Contains(du.Id))
                    .SelectMany(du => du.UserDepartments.Select(ud => ud.UserId))
                    .Distinct()
                    .ToListAsync();

                notificationRecipients.AddRange(deptUserIds);
            }

            if (request.LocationIds != null && request.LocationIds.Any())
            {
                var locUserIds = await _context.Locations
                    .Include(x => x.UserLocations)
                    .Where(lu => request.LocationIds.Contains(lu.Id) && !oldLocationRemediations.Select(lr => lr.LocationId).Contains(lu.Id))
                    .SelectMany(lu => lu.UserLocations.Select(ul => ul.UserId))
                    .Distinct()
                    .ToListAsync();

                notificationRecipients.AddRange(locUserIds);
            }

            // Send notifications to all resolved recipients
            if (notificationRecipients != null && notificationRecipients.Any())
            {
                foreach (var userId in notificationRecipients)
                {
                    // Loads the caller's owned organization so its name can fill the department
                    // placeholder; the caller is the sender shown in the mail.
                    await _context.Entry(user).Reference(u => u.OwnedOrganization).LoadAsync();
                    var _user = user;
                    var frontendLocalURL = _configuration["FrontEnd:URL"];
                    var frontendLocalURLProd = _configuration["FrontEnd:LocalURL"];

                    // In development the value under FrontEnd:LocalURL is used, in every other
                    // environment the value under FrontEnd:URL.
                    var frontendUrl = _env.IsDevelopment() ? frontendLocalURLProd : frontendLocalURL;
                    var approver = _user;
                    // If this id matches no user, assignedToUser is null and the name substitution
                    // below throws, which ends the whole update in the outer catch with a server
                    // error before SaveChanges runs.
                    var assignedToUser = await _context.Users
                        .FirstOrDefaultAsync(u => u.Id == userId);
                    // The avatar lookup uses the caller's id, so the image in the mail is the
                    // sender's; when the caller has no attachment a fixed default image address is
                    // used.
                    var assignedUserAvatarUrl =
                        (await _mediaAttachmentService.GetAttachmentForAsync<elralin.Domain.Entities.UserAggregate.User>(approver.Id))?.FilePath ??
                        "https://storage.googleapis.com/example-public-bucket/lms-images/user-icon.png";
                    string body = await _templateLoader.LoadAsync("Compliance", "RemediationAssigned.html");

                    // Placeholders are filled by plain string replacement, so a placeholder
                    // spelled differently in the template stays in the mail unchanged.
                    body = body.Replace("{UserName}", $"{assignedToUser.FirstName} {assignedToUser.LastName}".Trim());

                    while (body.Contains("{frontendUrl}"))
                        body = body.Replace("{frontendUrl}", frontendUrl);
                    while (body.Contains("{assigned_by_avatar}"))
                        body = body.Replace("{assigned_by_avatar}", assignedUserAvatarUrl);
                    var senderName = $"{approver.FirstName} {approver.LastName}".Trim();
                    // The sender's signature falls back step by step: no job title gives "Admin",
                    // and the department is the owned organization's name, else the first
                    // department's name, else "Admin Department".
                    var designation = approver.JobTitle ?? "Admin";
                    var department =
                        approver.OwnedOrganization?.Name ?? approver.Departments?.FirstOrDefault()?.Name ??
                        "Admin Department";
                    body = body.Replace("{Sender_Name}", senderName ?? "Admin");
                    body = body.Replace("{Designation}", designation);
                    body = body.Replace("{Department}", department);

                    // Notify remediation assignment
                    await _systemNotificationService.CreateNotificationAsync(new Interfaces.CreateSystemNotificationRequest
                    {
                        UserId = userId,
                        NotificationType = SystemNotificationTypeEnum.RemediationAssigned,
                        Module = NotificationModuleEnum.RiskAssessments,
                        Audience = NotificationAudienceEnum.User,
                        Title = "Remediation assigned to you",
                        Description = $"You have been assigned to remediation \"{remediation.Title}\".",
                        Priority = NotificationPriorityEnum.Medium,
                        TriggeringEvent = "RemediationAssigned",
                        AssociatedItemType = "Remediation",
                        AssociatedItemId = remediation.Id,
                        AssociatedItemTitle = remediation.Title,
                        Labels = new List<string> { "Remediation", "Assignment" },
                        EmailSubject = "You have been assigned a remediation task",
                        EmailBody = body
                    });
                }
            }

            // Handle completion date
            if (request.Status == ComplianceRemediationStatus.Completed && oldStatus != ComplianceRemediationStatus.Completed)
            {
                remediation.DateCompleted = DateTime.UtcNow;
            }
            else if (request.Status != ComplianceRemediationStatus.Completed)
            {
                remediation.DateCompleted = null;
            }
            else if (request.DateCompleted.HasValue)
            {
                remediation.DateCompleted = request.DateCompleted;
            }

            // Update metadata
            remediation.UpdatedAt = DateTime.UtcNow;

            // Files are sent with their 1-based position in the list, so the third file is passed
            // 3; uploads happen before SaveChanges, so they are already stored if the save later
            // fails.
            if (request.EvidenceFiles != null && request.EvidenceFiles.Any())
            {
                var folder = "RemediationEvidence";
                for (int i = 0; i < request.EvidenceFiles.Count; i++)
                {
                    await _mediaAttachmentService.UploadOrReplaceAsync<ComplianceRemediation>(
                        remediation.Id,
                        folder,
                        request.EvidenceFiles[i],
                        i + 1);
                }
            }

            // The evidence check runs after the uploads above, so files sent in this same request
            // count; no evidence only adds a note to the message and never blocks completion.
            if (request.Status == ComplianceRemediationStatus.Completed)
            {
                var attachments =
                    await _mediaAttachmentService.GetAttachmentsForAsync<ComplianceRemediation>(remediation.Id);
                if (attachments == null || !attachments.Any())
                {
                    notes = "Evidence is recommended for audit readiness.";
                }
            }

            // A single save commits the field changes, the removed and added assignment rows and
            // the completion date together.
            await _context.SaveChangesAsync();

            // NOTIFICATION: Notify user about status change
            if (oldStatus != request.Status)
            {
                await _systemNotificationService.CreateNotificationAsync(new Interfaces.CreateSystemNotificationRequest
                {
                    UserId = remediation.UserId,
                    NotificationType = SystemNotificationTypeEnum.RemediationStatusUpdate,
                    Module = NotificationModuleEnum.RiskAssessments,
                    Audience = NotificationAudienceEnum.User,
                    Title = "Remediation status updated",
                    Description = $"Remediation \"{remediation.Title}\" status changed from {oldStatus} to {request.Status}.",
                    Priority = NotificationPriorityEnum.Medium,
                    TriggeringEvent = "RemediationStatusUpdated",
                    AssociatedItemType = "Remediation",
                    AssociatedItemId = remediation.Id,
                    AssociatedItemTitle = remediation.Title,
                    Labels = new List<string> { "Remediation", "Status Update" }
                });
            }

            await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

            // With the evidence note the message reads "Remediation updated successfully. Evidence
            // is recommended for audit readiness."
            var message = "Remediation updated successfully.";
            if (!string.IsNullOrEmpty(notes))
            {
                message += " " + notes;
            }

            return ApiResult.ResponseSuccess(message);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error in ComplianceRemediationService: {Message}", exception.Message);

            return ApiResult.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
            
        }
    }
    public async Task<ApiResult<RemediationPreFillResponse>> GetRemediationPreFillFromGapAsync(Guid answerId)
    {
        try
        {
            var user = await GetActiveUserAsync();
            if (user is null)
                return ApiResult<RemediationPreFillResponse>.ResponseUnauthorized("No active user session.");

            var parentId = await GetParentIdAsync(user.Id);

            var answer = await _context.ComplianceAssessmentAnswers
                .Include(a => a.ComplianceAssessmentQuestion)
                .Include(a => a.ComplianceAssessmentInstance)
                    .ThenInclude(i => i.ComplianceAssessmentTemplate)
                .FirstOrDefaultAsync(a => a.Id == answerId && a.ComplianceAssessmentInstance.UserId == parentId && !a.IsDeleted);

            if (answer is null)
                return ApiResult<RemediationPreFillResponse>.ResponseNotFound("Answer not found.");

            var question = answer.ComplianceAssessmentQuestion;
            var instance = answer.ComplianceAssessmentInstance;

            // Guards against an answer whose question or instance did not load.
            if (question is null || instance is null)
                return ApiResult<RemediationPreFillResponse>.ResponseNotFound("Question or instance not found.");

            // Map category
            var category = MapQuestionCategoryToRemediationCategory(question.Category);

            // Map risk rating
            ComplianceRemediationRiskWeight? riskWeight = null;
            if (question.HhsRiskRating.HasValue)
            {
                // Ratings map by meaning through an explicit switch; any rating other than Low,
                // Medium or High leaves the weight null.
                riskWeight = question.HhsRiskRating.Value switch
                {
                    RiskRatingHHS.Low => ComplianceRemediationRiskWeight.Low,
                    RiskRatingHHS.Medium => ComplianceRemediationRiskWeight.Medium,
                    RiskRatingHHS.High => ComplianceRemediationRiskWeight.High,
                    _ => null
                };
            }

            // Build description from recommended standard and user notes, falling back to question text
            var descriptionParts = new List<string>();
            // With a recommended standard "Encrypt laptops" and notes "None yet" the description
            // is "Encrypt laptops", a blank line, then "Notes: None yet"; with neither, the
            // question text itself is used.
            if (!string.IsNullOrWhiteSpace(question.RecommendedStandard))
                descriptionParts.Add(question.RecommendedStandard);
            if (!string.IsNullOrWhiteSpace(answer.Notes))
                descriptionParts.Add($"Notes: {answer.Notes}");
            
            var description = descriptionParts.Any() 
                ? string.Join("\n\n", descriptionParts) 
                : question.Question;

            // Source assessment
            var sourceYear = instance.CompletedAt?.Year ?? instance.CreatedAt.Year;
            var sourceAssessment = $"HIPAA SRA {sourceYear}";

            // The draft is not saved; the client is expected to send it back through the create
            // endpoint, which repeats the instance and question checks.
            var preFill = new RemediationPreFillResponse
            {
                InstanceId = instance.Id,
                QuestionId = question.Id,
                Title = question.Question,
                Description = description,
                Category = category,
                HhsRiskWeight = riskWeight,
                SourceAssessment = sourceAssessment
            };

            return ApiResult<RemediationPreFillResponse>.ResponseSuccess(preFill);
        }
        catch (Exception exception)
        {
            return ApiResult<RemediationPreFillResponse>.ResponseServerError(exception.InnerException?.Message ?? exception.Message);
        }
    }
    /// <summary>
    /// Matching is by substring on the lower-cased, trimmed text and the first rule that hits wins,
    /// so "Administrative and Technical Safeguards" maps to Administrative. Empty, whitespace-only
    /// or unmatched text gives GeneralSecurity.
    /// </summary>
    private ComplianceRemediationCategory MapQuestionCategoryToRemediationCategory(string questionCategory)
    {
        if (string.IsNullOrWhiteSpace(questionCategory))
            return ComplianceRemediationCategory.GeneralSecurity;

        var normalized = questionCategory.ToLower().Trim();

        // Match common categories
        if (normalized.Contains("administrative"))
            return ComplianceRemediationCategory.Administrative;
        if (normalized.Contains("technical"))
            return ComplianceRemediationCategory.Technical;
        if (normalized.Contains("physical"))
            return ComplianceRemediationCategory.Physical;
        if (normalized.Contains("organizational") || normalized.Contains("ba requirements"))
            return ComplianceRemediationCategory.Organizational;
        if (normalized.Contains("contingency"))
            return ComplianceRemediationCategory.Contingency;

        return ComplianceRemediationCategory.GeneralSecurity;
    }
    /// <summary>
    /// Converts the stored UTC times to the timezone in the caller's token and formats them with
    /// the token's date and time formats; the plain, Date, Time and Display variants of each field
    /// carry the same strings. Assignment id lists are null when empty or not loaded, and evidence
    /// URLs are null when none exist. Each call makes one attachment lookup.
    /// </summary>
    private async Task<ComplianceRemediationResponse> MapToResponseAsync(ComplianceRemediation remediation)
    {
        var userTimezone = _jwtToken.ExtractTimezone();
        var userDateFormat = _jwtToken.ExtractDateFormat();
        var userTimeFormat = _jwtToken.ExtractTimeFormat();
        var convertedCreatedAt = _timezoneHelper.ConvertToLocalTime(remediation.CreatedAt, userTimezone);
        // Null due and completion dates stay null and every formatted field built from them is
        // null too.
        DateTime? convertedDueDate = remediation.DueDate is null ? null : _timezoneHelper.ConvertToLocalTime(remediation.DueDate.Value, userTimezone);
        DateTime? convertedDateCompleted = remediation.DateCompleted is null ? null : _timezoneHelper.ConvertToLocalTime(remediation.DateCompleted.Value, userTimezone);

        List<string> evidenceFileUrls = new();
        var evidenceFiles = await _mediaAttachmentService.GetAttachmentsForAsync<ComplianceRemediation>(remediation.Id);
        if (evidenceFiles != null && evidenceFiles.Any())
        {
            evidenceFileUrls = evidenceFiles.Select(a => a.FilePath).ToList();
        }

        return new ComplianceRemediationResponse
        {
            Id = remediation.Id,
            Title = remediation.Title,
            Description = remediation.Description,
            Category = remediation.Category,
            CategoryDisplay = remediation.Category.ToString(),
            Status = remediation.Status,
            StatusDisplay = remediation.Status.ToString(),
            HhsRiskWeight = remediation.HhsRiskWeight,
            HhsRiskWeightDisplay = remediation.HhsRiskWeight?.ToString(),
            SourceAssessment = remediation.SourceAssessment,
            LinkedAssessmentInstanceId = remediation.LinkedAssessmentInstanceId,
            LinkedAssessmentId = remediation.LinkedAssessmentInstance?.AssessmentId,
            QuestionId = remediation.QuestionId,
            UserIds = remediation.UserRemediations != null && remediation.UserRemediations.Any()
                ? remediation.UserRemediations.Select(ur => ur.UserId).ToList()
                : null,
            TeamIds = remediation.TeamRemediations != null && remediation.TeamRemediations.Any()
                ? remediation.TeamRemediations.Select(tr => tr.TeamId).ToList()
                : null,
            DepartmentIds = remediation.DepartmentRemediations != null && remediation.DepartmentRemediations.Any()
                ? remediation.DepartmentRemediations.Select(dr => dr.DepartmentId).ToList()
                : null,
            LocationIds = remediation.LocationRemediations != null && remediation.LocationRemediations.Any()
                ? remediation.LocationRemediations.Select(lr => lr.LocationId).ToList()
                : null,
            DueDate = convertedDueDate?.ToString(userDateFormat + " " + userTimeFormat),
            DueDateDate = convertedDueDate?.ToString(userDateFormat),
            DueDateTime = convertedDueDate?.ToString(userTimeFormat),
            DueDateDisplay = convertedDueDate?.ToString(userDateFormat + " " + userTimeFormat),
            DueDateDisplayDate = convertedDueDate?.ToString(userDateFormat),
            DueDateDisplayTime = convertedDueDate?.ToString(userTimeFormat),
            Notes = remediation.Notes,
            DateCompleted = convertedDateCompleted?.ToString(userDateFormat + " " + userTimeFormat),
            DateCompletedDate = convertedDateCompleted?.ToString(userDateFormat),
            DateCompletedTime = convertedDateCompleted?.ToString(userTimeFormat),
            DateCompletedDisplay = convertedDateCompleted?.ToString(userDateFormat + " " + userTimeFormat),
            DateCompletedDisplayDate = convertedDateCompleted?.ToString(userDateFormat),
            DateCompletedDisplayTime = convertedDateCompleted?.ToString(userTimeFormat),
            CreatedAt = convertedCreatedAt.ToString(userDateFormat + " " + userTimeFormat),
            CreatedAtDate = convertedCreatedAt.ToString(userDateFormat),
            CreatedAtTime = convertedCreatedAt.ToString(userTimeFormat),
            CreatedAtDisplay = convertedCreatedAt.ToString(userDateFormat + " " + userTimeFormat),
            CreatedAtDisplayDate = convertedCreatedAt.ToString(userDateFormat),
            CreatedAtDisplayTime = convertedCreatedAt.ToString(userTimeFormat),
            EvidenceFileUrls = evidenceFileUrls?.Any() == true ? evidenceFileUrls : null
        };
    }

    /// <summary>
    /// Same mapping as MapToResponseAsync without the attachment lookup: assignment id lists are
    /// always null and EvidenceFileUrls is an empty list rather than null.
    /// </summary>
    private ComplianceRemediationResponse MapToResponse(ComplianceRemediation remediation)
    {
        var userTimezone = _jwtToken.ExtractTimezone();
        var userDateFormat = _jwtToken.ExtractDateFormat();
        var userTimeFormat = _jwtToken.ExtractTimeFormat();
        var convertedCreatedAt = _timezoneHelper.ConvertToLocalTime(remediation.CreatedAt, userTimezone);
        DateTime? convertedDueDate = remediation.DueDate is null ? null : _timezoneHelper.ConvertToLocalTime(remediation.DueDate.Value, userTimezone);
        DateTime? convertedDateCompleted = remediation.DateCompleted is null ? null : _timezoneHelper.ConvertToLocalTime(remediation.DateCompleted.Value, userTimezone);

        return new ComplianceRemediationResponse
        {
            Id = remediation.Id,
            Title = remediation.Title,
            Description = remediation.Description,
            Category = remediation.Category,
            CategoryDisplay = remediation.Category.ToString(),
            Status = remediation.Status,
            StatusDisplay = remediation.Status.ToString(),
            HhsRiskWeight = remediation.HhsRiskWeight,
            HhsRiskWeightDisplay = remediation.HhsRiskWeight?.ToString(),
            SourceAssessment = remediation.SourceAssessment,
            LinkedAssessmentInstanceId = remediation.LinkedAssessmentInstanceId,
            LinkedAssessmentId = remediation.LinkedAssessmentInstance?.AssessmentId,
            QuestionId = remediation.QuestionId,
            UserIds = null,
            TeamIds = null,
            DepartmentIds = null,
            LocationIds = null,
            DueDate = convertedDueDate?.ToString(userDateFormat + " " + userTimeFormat),
            DueDateDate = convertedDueDate?.ToString(userDateFormat),
            DueDateTime = convertedDueDate?.ToString(userTimeFormat),
            DueDateDisplay = convertedDueDate?.ToString(userDateFormat + " " + userTimeFormat),
            DueDateDisplayDate = convertedDueDate?.ToString(userDateFormat),
            DueDateDisplayTime = convertedDueDate?.ToString(userTimeFormat),
            Notes = remediation.Notes,
            DateCompleted = convertedDateCompleted?.ToString(userDateFormat + " " + userTimeFormat),
            DateCompletedDate = convertedDateCompleted?.ToString(userDateFormat),
            DateCompletedTime = convertedDateCompleted?.ToString(userTimeFormat),
            DateCompletedDisplay = convertedDateCompleted?.ToString(userDateFormat + " " + userTimeFormat),
            DateCompletedDisplayDate = convertedDateCompleted?.ToString(userDateFormat),
            DateCompletedDisplayTime = convertedDateCompleted?.ToString(userTimeFormat),
            CreatedAt = convertedCreatedAt.ToString(userDateFormat + " " + userTimeFormat),
            CreatedAtDate = convertedCreatedAt.ToString(userDateFormat),
            CreatedAtTime = convertedCreatedAt.ToString(userTimeFormat),
            CreatedAtDisplay = convertedCreatedAt.ToString(userDateFormat + " " + userTimeFormat),
            CreatedAtDisplayDate = convertedCreatedAt.ToString(userDateFormat),
            CreatedAtDisplayTime = convertedCreatedAt.ToString(userTimeFormat),
            EvidenceFileUrls = new List<string>()
        };
    }
}
