/*
 * Serves a signed-in user's own incident reports: listing them with filters and paging, viewing
 * one with its documents and investigation notes, reporting a new one, editing it and
 * soft-deleting it. Each public method reloads the current user from the database and answers
 * Unauthorized when that row is missing; all but delete also resolve the user's parent id, which
 * scopes configuration, notification settings, documents, notes and attachments. Listing and
 * viewing are refused when the parent's incident configuration switches off viewing submitted
 * incidents. Listing results pass through a chain of in-place steps that fill notification state,
 * file URLs, status labels and local dates. Public methods turn exceptions into server-error
 * ApiResult values instead of throwing.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces.UserInterfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.CloudStorage;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Result;

namespace elralin.Application.Services.UserServices;

/// <summary>
/// Every handler works through the single injected DatabaseContext; update and delete load
/// incidents with tracking, change them in place and save through that context.
/// </summary>
public class UserIncidentService : IUserIncidentService, IAppService
{
    private readonly IDateTimeService _dateTimeService;
    private readonly ICurrentUserProvider _currentUser;
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    private readonly IFileStorageService _fileStorage;
    private readonly IMapper _mapper;
    /// <summary>
    /// Supplies the caller's timezone id and the date and time format strings, read afresh in each
    /// formatting pass.
    /// </summary>
    private readonly IJWTService _jwtToken;
    private readonly ITimezoneHelper _timezoneHelper;
    /// <summary>
    /// Chooses an investigator and CC users for a new incident and creates their assignment
    /// notifications.
    /// </summary>
    private readonly IncidentRoutingService _routingService;
    /// <summary>
    /// Maps a user id to the parent id that owns configuration, documents, notes, attachments and
    /// notification settings for that user.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    private readonly ILogger<UserIncidentService> _logger;

    public UserIncidentService(IDateTimeService dateTimeService, ICurrentUserProvider currentUser, DatabaseContext context, IConfiguration configuration, IFileStorageService fileStorage, IMapper mapper, IJWTService jwtToken, ITimezoneHelper timezoneHelper, IExtractParentService extractParent, IncidentRoutingService routingService, ILogger<UserIncidentService> logger)
    {
        _dateTimeService = dateTimeService;
        _currentUser = currentUser;
        _context = context;
        _configuration = configuration;
        _fileStorage = fileStorage;
        _mapper = mapper;
        _jwtToken = jwtToken;
        _timezoneHelper = timezoneHelper;
        _extractParent = extractParent;
        _routingService = routingService;
        _logger = logger;
    }

    #region Get Incidents

    /// <summary>
    /// Lists the current user's own non-deleted incidents, newest first, one page at a time, with
    /// optional status and search filters. An empty page returns NotFound rather than an empty
    /// success. Any exception is logged and returned as a server error carrying the inner
    /// exception's message when there is one, otherwise the outer message.
    /// </summary>
    public async Task<ApiResult<Shared.Responses.PagedResult<IncidentResponse>>> GetUserIncidentsAsync(GetUserIncidentsRequest request)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            // Reading the user row rather than trusting the token alone means a token whose user
            // no longer exists gets Unauthorized.
            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            // The parent id is reused below for the configuration lookup and for the notification
            // rollup.
            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var userCanView = await _context.IncidentConfigurations
                .FirstOrDefaultAsync(c => c.OrganizationId == parentId && !c.IsDeleted);

            // A missing configuration row counts as allowed: null falls through to true, so only
            // an explicit false on the parent's configuration blocks the listing.
            if (!(userCanView?.UsersCanViewSubmittedIncidents ?? true))
                return ApiResult.ResponseForbidden("You do not have permission to view submitted incidents. This feature has been disabled by your administrator.");

            // -------- Base query: only incidents reported by this user --------
            var queryable = _context.Incidents
                .Include(i => i.CreatedBy)
                .Include(i => i.ReportedBy)
                .Include(i => i.InvestigatorUser)
                .Include(i => i.ComplianceDocuments)
                .Where(i => !i.IsDeleted && i.ReportedByUserId == user.Id);

            // User-facing status names map to stored statuses: Submitted is Open, UnderReview is
            // PendingComplianceReview, Closed is Closed; any other value leaves the query
            // unfiltered.
            if (request.Status != UserIncidentStatusFilterEnum.All)
            {
                queryable = request.Status switch
                {
                    UserIncidentStatusFilterEnum.Submitted => queryable.Where(i => i.Status == IncidentStatusEnum.Open),
                    UserIncidentStatusFilterEnum.UnderReview => queryable.Where(i => i.Status == IncidentStatusEnum.PendingComplianceReview),
                    UserIncidentStatusFilterEnum.Closed => queryable.Where(i => i.Status == IncidentStatusEnum.Closed),
                    _ => queryable
                };
            }

            // A search runs only when there is text and a query type other than the enum's default
            // value; if either is absent, no search filter is applied.
            if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != default(GetUserIncidentsQueryType))
            {
                var search = request.SearchQuery.Trim();

                // TryParse reads the untrimmed text. When SubmittedAt is chosen but the text does
                // not parse as a date, neither branch runs and the search is ignored.
                if (request.QueryType == GetUserIncidentsQueryType.SubmittedAt &&
                    DateTime.TryParse(request.SearchQuery, out var dateSearchTerm))
                {
                    // Matches a whole calendar day in the user's timezone, as the listing shows
                    // dates: from local midnight of the parsed date up to, but not including, the
                    // next local midnight.
                    var probe = DateTime.SpecifyKind(dateSearchTerm.Date.AddHours(12), DateTimeKind.Utc);
                    // The offset is local time minus UTC at noon of that date. Example: in a zone
                    // at UTC+5 the offset is five hours, so startOfDay is 19:00 UTC on the
                    // previous day and endOfDay is 19:00 UTC on the parsed day.
                    var offset = _timezoneHelper.ConvertToLocalTime(probe, _jwtToken.ExtractTimezone()) - probe;
                    var startOfDay = DateTime.SpecifyKind(dateSearchTerm.Date - offset, DateTimeKind.Utc);
                    var endOfDay = startOfDay.AddDays(1);
                    queryable = queryable.Where(i => i.CreatedAt >= startOfDay && i.CreatedAt < endOfDay);
                }
                else if (request.QueryType != GetUserIncidentsQueryType.SubmittedAt)
                {
                    // Categories whose name or display name holds the search are found before the
                    // query, so the provider only compares values it can translate.
                    var categories = Enum.GetValues<IncidentCategoryEnum>().Where(c =>
                        c.ToString().Contains(search, StringComparison.OrdinalIgnoreCase) ||
                        EnumExtensions.GetDisplayName(c).Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                    // An empty category match list yields no incidents for a Category search.
                    // ReferenceId and Title compare lower-cased text, which makes them
                    // case-insensitive, and skip rows where the field is null.
                    queryable = request.QueryType switch
                    {
                        GetUserIncidentsQueryType.Category => queryable.Where(i => categories.Contains(i.Category)),
                        GetUserIncidentsQueryType.ReferenceId => queryable.Where(i => i.IncidentNumber != null && i.IncidentNumber.ToLower().Contains(search.ToLower())),
                        GetUserIncidentsQueryType.Title => queryable.Where(i => i.Title != null && i.Title.ToLower().Contains(search.ToLower())),
                        _ => queryable
                    };
                }
            }

            // Ordering comes before paging, so page boundaries follow submission time; the
            // requested page number and size are passed through unchanged.
            var pagedIncidents = await queryable
                .OrderByDescending(i => i.CreatedAt)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);

            if (pagedIncidents.Items.Count == 0)
                return ApiResult.ResponseNotFound("No incidents found.");

            // AutoMapper builds the response items; the steps below then rewrite their fields in
            // place.
            var response = _mapper.Map<List<IncidentResponse>>(pagedIncidents.Items);
            var pagedResult = new Shared.Responses.PagedResult<IncidentResponse>(
                response,
                pagedIncidents.TotalCount,
                pagedIncidents.PageNumber,
                pagedIncidents.PageSize);

            // The rollup logs and swallows its own errors, but a storage exception inside
            // SetFilesPaths propagates to the catch below and fails the whole listing.
            await ApplyNotificationRollupAsync(pagedResult.Items, parentId);

            await SetFilesPaths(pagedResult.Items);

            await SetStatus(pagedResult.Items);

            FormatDates(pagedResult.Items);

            return ApiResult.ResponseSuccess<Shared.Responses.PagedResult<IncidentResponse>>(pagedResult);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in GetAllIncidentsAsync: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// Sets each incident's Notification summary from breach-notification settings owned by
    /// parentId, loaded in one query for the whole page. "-" means there are no rows, or only
    /// not-applicable rows. Otherwise the summary is "Pending" if any applicable row is pending,
    /// else "Completed". Example: rows {not applicable, Completed} and {applicable, Pending} give
    /// "Pending". On error the summary keeps whatever value the mapper produced.
    /// </summary>
    private async Task ApplyNotificationRollupAsync(List<IncidentResponse> response, Guid parentId)
    {
        if (response is null || response.Count == 0) return;
        try
        {
            var incidentIds = response.Select(i => i.Id).ToList();
            var settings = await _context.BreachNotificationSettings
                .AsNoTracking()
                .Where(s => incidentIds.Contains(s.IncidentId) && !s.IsDeleted && s.UserId == parentId)
                .Select(s => new { s.IncidentId, s.IsNotApplicable, s.Status })
                .ToListAsync();

            // Grouping by incident turns the flat rows into a lookup, so each response item is
            // resolved without another query.
            var byIncident = settings
                .GroupBy(s => s.IncidentId)
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var incident in response)
            {
                if (!byIncident.TryGetValue(incident.Id, out var rows) || rows is null || rows.Count == 0)
                {
                    incident.Notification = "-";
                    continue;
                }

                var applicable = rows.Where(r => !r.IsNotApplicable).ToList();
                if (applicable.Count == 0)
                {
                    incident.Notification = "-";
                    continue;
                }

                incident.Notification = applicable.Any(r => r.Status == BreachNotificationStatusEnum.Pending)
                    ? "Pending"
                    : "Completed";
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error computing Notification rollup. Message: {Message}", ex.Message);
        }
    }

    /// <summary>
    /// Returns one incident's full detail, but only after confirming that viewing is allowed for
    /// the parent and that the incident exists, is not deleted and was reported by the current
    /// user. Otherwise it returns Forbidden or NotFound. Exceptions come back as server errors
    /// without being logged.
    /// </summary>
    public async Task<ApiResult<IncidentDetailResponse>> GetUserIncidentByIdAsync(Guid incidentId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var userCanView = await _context.IncidentConfigurations
                .FirstOrDefaultAsync(c => c.OrganizationId == parentId && !c.IsDeleted);

            if (!(userCanView?.UsersCanViewSubmittedIncidents ?? true))
                return ApiResult.ResponseForbidden("You do not have permission to view submitted incidents. This feature has been disabled by your administrator.");

            // This lookup serves as the ownership check; the response itself comes from the
            // separate untracked load in GetIncidentDetailAsync.
            var checkIncident = await _context.Incidents
                .Include(i => i.CreatedBy)
                .Include(i => i.ReportedBy)
                .Include(i => i.InvestigatorUser)
                .Include(i => i.ComplianceDocuments)
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.ReportedByUserId == user.Id);

            if (checkIncident is null)
                return ApiResult.ResponseNotFound("Incident not found.");

            return await GetIncidentDetailAsync(incidentId);
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }

    /// <summary>
    /// The edit view shares the read path, including its ownership and view-permission checks.
    /// </summary>
    public async Task<ApiResult<IncidentDetailResponse>> GetUserIncidentByIdForEditAsync(Guid incidentId)
    {
        return await GetUserIncidentByIdAsync(incidentId);
    }

    /// <summary>
    /// Builds the detail response with no ownership or permission filter of its own, so callers
    /// must check access first. Dates are converted to the caller's timezone and formatted with the
    /// formats from the token. Supportive documents, investigation notes and their attachments are
    /// limited to the parent id and turned into storage URLs. A storage failure on a single file
    /// drops only that file.
    /// </summary>
    private async Task<ApiResult<IncidentDetailResponse>> GetIncidentDetailAsync(Guid incidentId)
    {
        var userInfo = _currentUser.GetCurrentUser();
        var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

        var incident = await _context.Incidents
            .Include(i => i.CreatedBy)
            .Include(i => i.ReportedBy)
            .Include(i => i.InvestigatorUser)
            .Include(i => i.ComplianceDocuments)
            .AsNoTracking()
            .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted);

        if (incident is null)
            return ApiResult.ResponseNotFound("Incident not found.");

        var timezoneId = _jwtToken.ExtractTimezone();
        var dateFormat = _jwtToken.ExtractDateFormat();
        var timeFormat = _jwtToken.ExtractTimeFormat();

        // Stored times are converted to the token's timezone before any formatting.
        var localIncidentDate = _timezoneHelper.ConvertToLocalTime(incident.DateAndTimeOfIncident, timezoneId);
        var localCreatedAt = _timezoneHelper.ConvertToLocalTime(incident.CreatedAt, timezoneId);

        var incidentDate = localIncidentDate.Date.ToString(dateFormat);
        // TimeOfIncident uses a fixed 12-hour pattern, while the other time fields follow the
        // token's time format.
        var incidentTime = localIncidentDate.ToString("hh:mm tt");

        var cleanedDetail = incident.IncidentDetail ?? string.Empty;
        // Stored detail may begin with a "Description:" label; it is removed case-insensitively
        // and the rest trimmed, the same way SetFilesPaths treats listed items.
        if (cleanedDetail.StartsWith("Description:", StringComparison.OrdinalIgnoreCase))
        {
            cleanedDetail = cleanedDetail.Substring("Description:".Length).Trim();
        }

        // When no number is stored, one is built from CreatedAt as "INC-" plus two-digit year,
        // month and three-digit milliseconds. Missing reporter or investigator users show as
        // "Unknown".
        var response = new IncidentDetailResponse
        {
            Id = incident.Id,
            IncidentNumber = incident.IncidentNumber ?? $"INC-{incident.CreatedAt:yyMMfff}",
            IncidentType = incident.IncidentType,
            IncidentTypeDisplayName = incident.IncidentType.GetDisplayName(),
            Category = incident.Category,
            CategoryDisplayName = incident.Category.GetDisplayName(),
            ReportedBy = incident.ReportedBy != null ? $"{incident.ReportedBy.FirstName} {incident.ReportedBy.LastName}".Trim() : "Unknown",
            ReportedByUserId = incident.ReportedByUserId,
            DateAndTimeOfIncident = localIncidentDate.ToString($"{dateFormat} {timeFormat}"),
            DateAndTimeOfIncidentDate = localIncidentDate.ToString(dateFormat),
            DateAndTimeOfIncidentTime = localIncidentDate.ToString(timeFormat),
            DateOfIncident = incidentDate,
            TimeOfIncident = incidentTime,
            InvestigatorUser = incident.InvestigatorUser != null ? $"{incident.InvestigatorUser.FirstName} {incident.InvestigatorUser.LastName}".Trim() : "Unknown",
            InvestigatorUserId = incident.InvestigatorUserId,
            Title = incident.Title,
            IncidentDetail = cleanedDetail,
            Status = incident.Status,
            StatusDisplayName = incident.Status.ToString(),
            CreatedAt = localCreatedAt.ToString($"{dateFormat} {timeFormat}"),
            CreatedAtDate = localCreatedAt.ToString(dateFormat),
            CreatedAtTime = localCreatedAt.ToString(timeFormat),
            UpdatedAt = incident.UpdatedAt.HasValue ? _timezoneHelper.ConvertToLocalTime(incident.UpdatedAt.Value, timezoneId).ToString($"{dateFormat} {timeFormat}") : null,
            UpdatedAtDate = incident.UpdatedAt.HasValue ? _timezoneHelper.ConvertToLocalTime(incident.UpdatedAt.Value, timezoneId).ToString(dateFormat) : null,
            UpdatedAtTime = incident.UpdatedAt.HasValue ? _timezoneHelper.ConvertToLocalTime(incident.UpdatedAt.Value, timezoneId).ToString(timeFormat) : null,
            CreatedById = incident.CreatedById,
            WhenDiscovered = incident.WhenDiscovered,
            WhenInformedSuperior = incident.WhenInformedSuperior,
            ImmediateActionsTaken = incident.ImmediateActionsTaken,
            PreventionSuggestions = incident.PreventionSuggestions
        };

        // Load supportive documents
        var supportiveDocuments = await _context.ComplianceDocuments
            .Where(d => d.IncidentId == incident.Id && d.EntityType == Shared.Enums.ComplianceManagement.EntityTypeEnum.Incident && d.UserId == parentId)
            .ToListAsync();

        // Each document's URL is requested separately; only a result whose Status is 200 is added,
        // and any exception skips that document.
        foreach (var doc in supportiveDocuments)
        {
            try
            {
                dynamic file = await _fileStorage.GetFileUrlAsync(doc.UniqueFileName, 30);
                if (file.Status == 200)
                {
                    // Stored names carry a generated prefix ending in "_" (see
                    // UploadIncidentDocument), so everything up to the first underscore is
                    // dropped: "abc_report_v2.pdf" becomes "report_v2.pdf". The extension is then
                    // read from the display name.
                    var displayName = doc.FileName ?? System.IO.Path.GetFileName(doc.UniqueFileName ?? string.Empty);
                    if (!string.IsNullOrEmpty(displayName) && displayName.Contains("_"))
                    {
                        var parts = displayName.Split('_');
                        if (parts.Length > 1)
                            displayName = string.Join("_", parts.Skip(1));
                    }
                    response.SupportiveDocumentUrls.Add(new DocumentFileResponse {
                        Url = (string)file.Location,
                        FileName = displayName,
                        ExtensionType = System.IO.Path.GetExtension(displayName)?.TrimStart('.') ?? string.Empty
                    });
                }
            }
            catch
            {
                // Skip documents with invalid or missing file paths
            }
        }

        // Load investigation notes
        var investigationNotes = await _context.InvestigationNotes
            .Include(n => n.CreatedBy)
            .Where(n => n.IncidentId == incidentId && !n.IsDeleted && n.UserId == parentId)
            .OrderByDescending(n => n.CreatedAt)
            .ToListAsync();

        response.InvestigationNotes = new List<InvestigationNoteResponse>();
        foreach (var note in investigationNotes)
        {
            // Attachments are queried once per note, so the number of notes sets the number of
            // extra database round trips.
            var files = await _context.MediaAttachments
                .Where(a => a.MediaAttachmentableId == note.Id && a.MediaAttachmentableType == nameof(InvestigationNote) && !a.IsDeleted && a.UserId == parentId)
                .ToListAsync();

            var fileUrls = new List<DocumentFileResponse>();
            foreach (var file in files)
            {
                // The display name follows the same prefix rule as documents, and a name with no
                // underscore is kept whole. An empty path leaves the display name empty, but the
                // URL is still requested.
                var displayName = string.Empty;
                var currentPath = file.FilePath;
                if (!string.IsNullOrEmpty(currentPath))
                {
                    var storedName = System.IO.Path.GetFileName(currentPath);
                    if (storedName.Contains("_"))
                    {
                        var parts = storedName.Split('_');
                        if (parts.Length > 1)
                            displayName = string.Join("_", parts.Skip(1));
                    }
                    else { displayName = storedName; }
                }
                try
                {
                    dynamic result = await _fileStorage.GetFileUrlAsync(currentPath, 30);
                    if (result.Status == 200)
                    {
                        fileUrls.Add(new DocumentFileResponse {
                            Url = (string)result.Location,
                            FileName = displayName,
                            ExtensionType = System.IO.Path.GetExtension(displayName)?.TrimStart('.') ?? string.Empty
                        });
                        // Each attachment URL goes both into its note's list and into the flat
                        // InvestigationFileUrls list on the response.
                        response.InvestigationFileUrls.Add(result.Location);
                    }
                }
                catch { }
            }

            // Note timestamps are converted and formatted the same way as the incident's own
            // dates.
            var localNoteDate = _timezoneHelper.ConvertToLocalTime(note.CreatedAt, timezoneId);
            response.InvestigationNotes.Add(new InvestigationNoteResponse
            {
                Id = note.Id,
                Note = note.Note,
                CreatedBy = note.CreatedBy != null ? $"{note.CreatedBy.FirstName} {note.CreatedBy.LastName}".Trim() : "Unknown",
                CreatedById = note.CreatedById,
                CreatedAt = localNoteDate.ToString($"{dateFormat} {timeFormat}"),
                CreatedAtDate = localNoteDate.ToString(dateFormat),
                CreatedAtTime = localNoteDate.ToString(timeFormat),
                FileUrls = fileUrls
            });
        }

        return ApiResult.ResponseSuccess(response);
    }

    /// <summary>
    /// Renames stored status text to user-facing labels: "Open" becomes "Submitted" and
    /// "PendingComplianceReview" becomes "Under Review". Other values and empty strings are left as
    /// they are.
    /// </summary>
    private async Task SetStatus(List<IncidentResponse> response)
    {
        foreach (var item in response)
        {
            if (!string.IsNullOrEmpty(item.Status))
            {
                item.Status = item.Status switch
                {
                    "Open" => "Submitted",
                    "PendingComplianceReview" => "Under Review",
                    _ => item.Status
                };
            }
        }
    }

    /// <summary>
    /// For each listed item, strips a leading "Description:" label from the detail. It also
    /// replaces a stored UploadedFilePath with a storage URL when the lookup returns Status 200;
    /// otherwise the stored path stays. Storage exceptions are not caught here.
    /// </summary>
    private async Task SetFilesPaths(List<IncidentResponse> response)
    {
        foreach (var item in response)
        {
            if (!string.IsNullOrEmpty(item.IncidentDetail) && item.IncidentDetail.StartsWith("Description:", StringComparison.OrdinalIgnoreCase))
            {
                item.IncidentDetail = item.IncidentDetail.Substring("Description:".Length).Trim();
            }
            if (!string.IsNullOrEmpty(item.UploadedFilePath))
            {
                dynamic file = await _fileStorage.GetFileUrlAsync(item.UploadedFilePath, 30);
                if (file.Status == 200)
                {
                    item.UploadedFilePath = file.Location;
                }
            }
        }
    }

    /// <summary>
    /// Reparses the date strings the mapper put on each item and rewrites them as the caller's
    /// local time in the token's formats, filling the combined, date-only and time-only fields. A
    /// string that is empty or fails DateTime.TryParse is left untouched, along with its split
    /// fields.
    /// </summary>
    private void FormatDates(List<IncidentResponse> response)
    {
        var timezoneId = _jwtToken.ExtractTimezone();
        var dateFormat = _jwtToken.ExtractDateFormat();
        var timeFormat = _jwtToken.ExtractTimeFormat();

        foreach (var item in response)
        {
            if (!string.IsNullOrEmpty(item.CreatedAt) && DateTime.TryParse(item.CreatedAt, out var createdAt))
            {
                var localCreatedAt = _timezoneHelper.ConvertToLocalTime(createdAt, timezoneId);
                item.CreatedAt = localCreatedAt.ToString($"{dateFormat} {timeFormat}");
                item.CreatedAtDate = localCreatedAt.ToString(dateFormat);
                item.CreatedAtTime = localCreatedAt.ToString(timeFormat);
            }

            if (!string.IsNullOrEmpty(item.UpdatedAt) && DateTime.TryParse(item.UpdatedAt, out var updatedAt))
            {
                var localUpdatedAt = _timezoneHelper.ConvertToLocalTime(updatedAt, timezoneId);
                item.UpdatedAt = localUpdatedAt.ToString($"{dateFormat} {timeFormat}");
                item.UpdatedAtDate = localUpdatedAt.ToString(dateFormat);
                item.UpdatedAtTime = localUpdatedAt.ToString(timeFormat);
            }

            if (!string.IsNullOrEmpty(item.DateAndTimeOfIncident) && DateTime.TryParse(item.DateAndTimeOfIncident, out var incidentDate))
            {
                var localIncidentDate = _timezoneHelper.ConvertToLocalTime(incidentDate, timezoneId);
                item.DateAndTimeOfIncident = localIncidentDate.ToString($"{dateFormat} {timeFormat}");
                item.DateAndTimeOfIncidentDate = localIncidentDate.ToString(dateFormat);
                item.DateAndTimeOfIncidentTime = localIncidentDate.ToString(timeFormat);
                // Here TimeOfIncident follows the token's time format, unlike the fixed pattern
                // used in the detail view.
                item.TimeOfIncident = localIncidentDate.ToString(timeFormat);
            }
        }
    }
    #endregion

    #region Report Incident

    /// <summary>
    /// Validates the request, then creates an Open incident reported by the current user, routed to
    /// an investigator, numbered and owned by the parent id. It then creates notifications and
    /// stores the attached documents. A validation failure returns BadRequest with its errors; any
    /// exception returns a server error, even if the incident was already saved.
    /// </summary>
    public async Task<ApiResult> ReportIncidentAsync(ReportIncidentRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            // Use the submitted incident date instead of current server time
            // so the DateAndTimeOfIncident reflects when the user actually observed the incident
            var dateTimeOfIncident = request.DateOfIncident;
            // The reported time is server UTC, while the incident time is whatever the request
            // carried.
            var dateReported = DateTime.UtcNow;

            // Route the incident to an investigator
            var routingResult = await _routingService.RouteIncidentAsync(
                user.Id, request.IncidentType);

            // Generate incident number
            var incidentNumber = GenerateIncidentNumber(dateReported);

            // Create new incident
            var incident = new Incident
            {
                Category = request.Category,
                CreatedById = user.Id,
                DateAndTimeOfIncident = dateTimeOfIncident,
                DateReported = dateReported,
                IncidentNumber = incidentNumber,
                IncidentType = request.IncidentType,
                IncidentDetail = request.IncidentDetail,
                InvestigatorUserId = routingResult.AssignedInvestigatorId,
                ReportedByUserId = user.Id,
                Title = request.Title,
                Status = Shared.Enums.ComplianceManagement.IncidentStatusEnum.Open,
                UserId = parentId
            };

            // The first save writes the incident alone; notifications and documents follow, so a
            // failure in those steps leaves the incident saved without them.
            _context.Incidents.Add(incident);
            await _context.SaveChangesAsync();

            // Create assignment notifications for the routed users
            await _routingService.CreateAssignmentNotificationsAsync(
                incident.Id, incidentNumber, request.Title,
                routingResult.AssignedInvestigatorId, routingResult.CcUserIds, user.Id);

            // Handle document uploads
            if (request.SupportiveDocuments != null && request.SupportiveDocuments.Any())
            {
                // Zero-length files are skipped, and a failed upload comes back as an empty pair
                // and gets no document row. The rest are recorded with the full storage path as
                // UniqueFileName and the prefixed name as FileName.
                foreach (var file in request.SupportiveDocuments)
                {
                    if (file.Length > 0)
                    {
                        var (uniqueFileName, fileName) = await UploadIncidentDocument(file);
                        if (!string.IsNullOrEmpty(uniqueFileName) && !string.IsNullOrEmpty(fileName))
                        {
                            // Save to ComplianceDocuments table
                            var complianceDocument = new ComplianceDocument
                            {
                                CreatedById = user.Id,
                                FileName = fileName,
                                UniqueFileName = uniqueFileName,
                                IncidentId = incident.Id,
                                EntityType = Shared.Enums.ComplianceManagement.EntityTypeEnum.Incident,
                                UserId = parentId,
                                CreatedAt = DateTime.UtcNow
                            };
                            _context.ComplianceDocuments.Add(complianceDocument);
                        }
                    }
                }

                // A single save writes all document rows together.
                await _context.SaveChangesAsync();
            }

            return ApiResult.ResponseCreated("Incident reported successfully.");
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    #endregion

    #region Update Incident

    /// <summary>
    /// Lets the reporter change the category, type, date, title and detail of their own non-deleted
    /// incident; status, investigator and number stay as they were. Validation uses the same
    /// request type as reporting. Documents are replaced only when the request carries a non-empty
    /// file.
    /// </summary>
    public async Task<ApiResult> UpdateUserIncidentAsync(Guid incidentId, ReportIncidentRequest request)
    {
        try
        {
            await request.ValidateAsync();
            if (!request.IsValid)
                return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));

            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var parentId = await _extractParent.GetParentIdAsync(user.Id);

            var incident = await _context.Incidents
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.ReportedByUserId == user.Id);

            if (incident == null)
                return ApiResult.ResponseNotFound("Incident not found or you don't have permission to update it.");

            var dateTimeOfIncident = request.DateOfIncident;

            // Update incident
            incident.Category = request.Category;
            incident.DateAndTimeOfIncident = dateTimeOfIncident;
            incident.IncidentType = request.IncidentType;
            incident.IncidentDetail = request.IncidentDetail;
            incident.Title = request.Title;
            incident.UpdatedAt = DateTime.UtcNow;

            _context.Incidents.Update(incident);
            await _context.SaveChangesAsync();

            // Replace-all strategy: when a new file is attached, delete all existing ComplianceDocuments so no orphan files remain
            var existingDocuments = await _context.ComplianceDocuments
                .Where(d => d.IncidentId == incident.Id && d.EntityType == Shared.Enums.ComplianceManagement.EntityTypeEnum.Incident && !d.IsDeleted && d.UserId == parentId)
                .ToListAsync();

            // Only files with content count, so a request holding only empty files keeps the
            // existing documents.
            var hasNewDocuments = request.SupportiveDocuments != null &&
                                  request.SupportiveDocuments.Any(f => f.Length > 0);

            // Existing files are removed from storage before their rows are deleted. Storage
            // delete errors are ignored, so the rows are removed either way.
            if (hasNewDocuments && existingDocuments.Any())
            {
                foreach (var doc in existingDocuments)
                {
                    if (!string.IsNullOrEmpty(doc.UniqueFileName))
                    {
                        try { await _fileStorage.DeleteFileAsync(doc.UniqueFileName); } catch { }
                    }
                }

                _context.ComplianceDocuments.RemoveRange(existingDocuments);
                await _context.SaveChangesAsync();
            }

            // Upload new document (if any was attached)
            if (hasNewDocuments)
            {
                // Only the first non-empty file is stored, and any further files are ignored. If
                // this upload fails, the incident is left with no documents, because the old ones
                // were already removed.
                var newFile = request.SupportiveDocuments!.First(f => f.Length > 0);
                var (uniqueFileName, fileName) = await UploadIncidentDocument(newFile);
                if (!string.IsNullOrEmpty(uniqueFileName) && !string.IsNullOrEmpty(fileName))
                {
                    var newDoc = new ComplianceDocument
                    {
                        CreatedById = user.Id,
                        FileName = fileName,
                        UniqueFileName = uniqueFileName,
                        IncidentId = incident.Id,
                        EntityType = Shared.Enums.ComplianceManagement.EntityTypeEnum.Incident,
                        UserId = parentId,
                        CreatedAt = DateTime.UtcNow
                    };
                    _context.ComplianceDocuments.Add(newDoc);
                    await _context.SaveChangesAsync();
                }
            }

            return ApiResult.ResponseSuccess("Incident updated successfully.");
        }
        catch (Exception ex)
        {
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    #endregion

    #region Utility Methods

    /// <summary>
    /// Builds "INC-" + two-digit year and month + three-digit milliseconds of the reported time + a
    /// three-digit count. The count is one more than the incidents whose number starts with that
    /// month's prefix, deleted ones included, and it is computed synchronously. Example: at 7
    /// milliseconds with four earlier numbers that month, the suffix after the month is "007005".
    /// Counts above 999 keep only their first three digits, so 1234 contributes "123".
    /// </summary>
    private string GenerateIncidentNumber(DateTime dateReported)
    {
        var yearMonth = dateReported.ToString("yyMM");
        var countInMonth = _context.Incidents
            .Count(i => i.IncidentNumber != null && i.IncidentNumber.StartsWith($"INC-{yearMonth}")) + 1;
        var msPart = countInMonth.ToString("D3");
        var msPart2 = dateReported.Millisecond.ToString("D3");
        return $"INC-{yearMonth}{msPart2}{msPart.Substring(0, Math.Min(3, msPart.Length))}";
    }


    /// <summary>
    /// Uploads one form file under the folder configured at FilePaths:ComplianceFiles, named with a
    /// new GUID, an underscore and the client's file name. It returns the combined storage path and
    /// the prefixed name. On any exception it logs and returns two empty strings, which callers
    /// treat as nothing stored.
    /// </summary>
    private async Task<(string filePath, string fileName)> UploadIncidentDocument(Microsoft.AspNetCore.Http.IFormFile file)
    {
        try
        {
            var incidentFilePath = _configuration["FilePaths:ComplianceFiles"];

            // Backslashes become slashes first, so Path.GetFileName drops client directory parts
            // on any host: "C:\docs\a.pdf" becomes "a.pdf".
            var originalName = Path.GetFileName((file.FileName ?? string.Empty).Replace('\\', '/'));
            var fileName = Guid.NewGuid().ToString() + "_" + originalName;
            var uploadedFilePath = Path.Combine(incidentFilePath!, fileName);

            await _fileStorage.UploadFileAsync(file, uploadedFilePath);

            return (uploadedFilePath, fileName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in UploadIncidentFileAsync: {Message}", ex.Message);
            return (string.Empty, string.Empty);
        }
    }
    #endregion

    #region Delete Incident

    /// <summary>
    /// Soft-deletes an incident the current user reported by setting IsDeleted and UpdatedAt; its
    /// documents, notes and stored files are left in place. After this, the queries in this service
    /// that filter out deleted incidents no longer return it.
    /// </summary>
    public async Task<ApiResult> DeleteUserIncidentAsync(Guid incidentId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            var user = await _context.Users
                .FirstOrDefaultAsync(query => query.Id == userInfo.Id);

            if (user is null)
                return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");

            var incident = await _context.Incidents
                .FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted && i.ReportedByUserId == user.Id);

            if (incident == null)
                return ApiResult.ResponseNotFound("Incident not found or you don't have permission to delete it.");

            // Soft delete the incident
            incident.IsDeleted = true;
            incident.UpdatedAt = DateTime.UtcNow;

            _context.Incidents.Update(incident);
            await _context.SaveChangesAsync();


            return ApiResult.ResponseSuccess("Incident deleted successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in DeleteIncidentAsync: {Message}", ex.Message);
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
    #endregion
}
