/*
 * Reads incidents that belong to the caller's parent account and prepares them for display.
 * GetAllAsync and GetByIdAsync follow the same path: they resolve the current user, return
 * Unauthorized when no matching user row exists, and look up the parent id through the
 * extract-parent service. They then load incidents with creator, reporter, investigator and
 * compliance documents included, and map them to IncidentResponse objects. SetFilesPaths and then
 * FormatDates rewrite those objects in place. Any exception that escapes is logged and turned into
 * a server-error result that carries the inner exception's message when there is one.
 */
using AutoMapper;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Interfaces.common;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Extensions;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Constants;
using elralin.Shared.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using elralin.Domain.Interfaces;
using Microsoft.Extensions.Hosting;

namespace elralin.Application.Services;

public partial class IncidentService : IIncidentService, IAppService
{
    private readonly IDateTimeService _dateTimeService;
    private readonly IHashService _hashService;
    private readonly ITokenClaimsService _tokenClaimsService;
    private readonly ICurrentUserProvider _currentUser;
    /// <summary>
    /// EF Core context that supplies both the Users set checked for a session and the Incidents set
    /// queried by the read methods.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Used by SetFilesPaths to turn a stored upload path into a URL that can be returned.
    /// </summary>
    private readonly elralin.Infrastructure.CloudStorage.IFileStorageService _fileStorage;
    private readonly IMapper _mapper;
    private readonly IMediaAttachmentUploadService _media;
    /// <summary>
    /// Supplies the caller's timezone, date format and time format, which FormatDates reads once
    /// per call.
    /// </summary>
    private readonly Infrastructure.Services.IJWTService _jwtToken;
    private readonly Infrastructure.Services.ITimezoneHelper _timezoneHelper;
    private readonly IncidentRoutingService _routingService;
    private readonly IncidentStatusTransitionService _statusTransitionService;
    private readonly IncidentAuditLogService _auditLogService;
    private readonly IncidentDeadlineService _deadlineService;
    private readonly IncidentEvidencePackService _evidencePackService;
    /// <summary>
    /// Maps a user id to the parent id that incidents are filed under, which is the owner key used
    /// in both read methods.
    /// </summary>
    private readonly IExtractParentService _extractParent;
    private readonly ISystemNotificationService _systemNotificationService;
    private readonly elralin.Domain.Repositories.IComplianceDashboardRepository _complianceDashboardRepository;
    private readonly ILogger<IncidentService> _logger;
    private readonly elralin.Domain.Interfaces.IEmailTemplateLoader _templateLoader;
    private readonly IMediaAttachmentUploadService _mediaAttachmentService;
    private readonly IHostEnvironment _env;

    /// <summary>
    /// Assigns each injected dependency to its field and does nothing else.
    /// </summary>
    public IncidentService(
        IDateTimeService dateTimeService,
        IHashService hashService,
        ITokenClaimsService tokenClaimsService,
        ICurrentUserProvider currentUser,
        DatabaseContext context,
        IConfiguration configuration,
        elralin.Infrastructure.CloudStorage.IFileStorageService fileStorage,
        IMapper mapper,
        IMediaAttachmentUploadService media,
        Infrastructure.Services.IJWTService jwtToken,
        Infrastructure.Services.ITimezoneHelper timezoneHelper,
        IExtractParentService extractParent,
        IncidentRoutingService routingService,
        IncidentStatusTransitionService statusTransitionService,
        IncidentAuditLogService auditLogService,
        IncidentDeadlineService deadlineService,
        IncidentEvidencePackService evidencePackService,
        ISystemNotificationService systemNotificationService,
        elralin.Domain.Repositories.IComplianceDashboardRepository complianceDashboardRepository,
        ILogger<IncidentService> logger,
        IEmailTemplateLoader templateLoader,
        IMediaAttachmentUploadService mediaAttachmentService,
        IHostEnvironment env)
    {
        _dateTimeService = dateTimeService;
        _hashService = hashService;
        _tokenClaimsService = tokenClaimsService;
        _currentUser = currentUser;
        _context = context;
        _configuration = configuration;
        _fileStorage = fileStorage;
        _mapper = mapper;
        _media = media;
        _jwtToken = jwtToken;
        _timezoneHelper = timezoneHelper;
        _extractParent = extractParent;
        _routingService = routingService;
        _statusTransitionService = statusTransitionService;
        _auditLogService = auditLogService;
        _deadlineService = deadlineService;
        _evidencePackService = evidencePackService;
        _systemNotificationService = systemNotificationService;
        _complianceDashboardRepository = complianceDashboardRepository;
        _logger = logger;
        _templateLoader = templateLoader;
        _mediaAttachmentService = mediaAttachmentService;
        _env = env;
    }

    /// <summary>
    /// Returns every non-deleted incident owned by the caller's parent id. An empty match gives
    /// NotFound rather than a successful empty collection, so clients must treat that result as "no
    /// data".
    /// </summary>
    public async Task<ApiResult<ICollection<IncidentResponse>>> GetAllAsync()
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            // The `is User` pattern is false when FirstOrDefaultAsync yields null, so a valid
            // token for a user id with no row still ends in Unauthorized.
            bool userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is User;
            if (!userExists)
            {
                return ApiResult<ICollection<IncidentResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            // Incidents are filtered by this id rather than by the caller's own id, so all users
            // that resolve to the same parent id see the same list.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var incident = await _context.Incidents
                .Include(i => i.CreatedBy)
                .Include(i => i.ReportedBy)
                .Include(i => i.InvestigatorUser)
                .Include(i => i.ComplianceDocuments)
                .Where(i => !i.IsDeleted && i.UserId == parentId).ToListAsync();

            if (incident.Count == 0)
            {
                return ApiResult<ICollection<IncidentResponse>>.ResponseNotFound("No incidents found.");
            }

            var response = _mapper.Map<ICollection<IncidentResponse>>(incident);

            // ToList copies only the list, not the items. Because the helpers assign properties on
            // each IncidentResponse, their edits show up in the response collection that is
            // returned.
            await SetFilesPaths(response.ToList());
            FormatDates(response.ToList());

            return ApiResult<ICollection<IncidentResponse>>.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
            // Prefers the inner exception's message, so EF Core update or query errors surface
            // their underlying cause.
            return ApiResult<ICollection<IncidentResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }

    }

    /// <summary>
    /// For each item, strips a leading "Description:" from IncidentDetail and swaps the stored file
    /// path for a storage URL. A failure on one item is logged and the loop moves on, so the rest
    /// are still processed and the failed item keeps whatever it had. The outer catch logs and
    /// rethrows to the caller's handler.
    /// </summary>
    private async Task SetFilesPaths(List<IncidentResponse> response)
    {
        try
        {
            foreach (var item in response)
            {
                try
                {
                    // Remove "Description:" prefix from incident detail if present
                    if (!string.IsNullOrEmpty(item.IncidentDetail) && item.IncidentDetail.StartsWith("Description:", StringComparison.OrdinalIgnoreCase))
                    {
                        // Matching ignores case and the remainder is trimmed; for example
                        // "description:   Spill in lab" becomes "Spill in lab".
                        item.IncidentDetail = item.IncidentDetail.Substring("Description:".Length).Trim();
                    }
                    
                    if (!string.IsNullOrEmpty(item.UploadedFilePath))
                    {
                        // The result is dynamic, so Status and Location are bound at runtime. A
                        // result without those members throws a binder exception, which the
                        // per-item catch logs.
                        dynamic fileCloudUrl = await _fileStorage.GetFileUrlAsync(item.UploadedFilePath, 30);
                        // Any status other than 200, or a null result, leaves UploadedFilePath
                        // holding the stored path unchanged.
                        if (fileCloudUrl != null && fileCloudUrl.Status == 200)
                        {
                            item.UploadedFilePath = fileCloudUrl.Location;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error processing file path for incident {IncidentId}: {Message}", item?.Id, ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in SetFilesPaths: {Message}, StackTrace: {StackTrace}", ex.Message, ex.StackTrace);
            throw;
        }
    }

    /// <summary>
    /// Formats dates in the response according to the logged-in user's timezone.
    /// Converts UTC dates from the database to the user's timezone before formatting.
    /// </summary>
    private void FormatDates(List<IncidentResponse> response)
    {
        try
        {
            // Extract timezone from the logged-in user's JWT token
            var userTimezone = _jwtToken.ExtractTimezone();
            // Date and time patterns are combined with a single space for the full value; for
            // example "dd/MM/yyyy" and "HH:mm" give "dd/MM/yyyy HH:mm".
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var userTimeFormat = _jwtToken.ExtractTimeFormat();

            foreach (var item in response)
            {
                try
                {
                    // Format CreatedAt - convert UTC to user's timezone
                    if (!string.IsNullOrEmpty(item.CreatedAt) && DateTime.TryParse(item.CreatedAt, out var createdAt))
                    {
                        // Only values that DateTime.TryParse accepts are converted. Empty or
                        // unparseable strings are left exactly as mapped. The same rule applies to
                        // UpdatedAt and DateAndTimeOfIncident.
                        var createdAtLocal = _timezoneHelper.ConvertToLocalTime(createdAt, userTimezone);
                        item.CreatedAt = createdAtLocal.ToString($"{userDateFormat} {userTimeFormat}");
                        item.CreatedAtDate = createdAtLocal.ToString(userDateFormat);
                        item.CreatedAtTime = createdAtLocal.ToString(userTimeFormat);
                    }

                    // Format UpdatedAt - convert UTC to user's timezone
                    if (!string.IsNullOrEmpty(item.UpdatedAt) && DateTime.TryParse(item.UpdatedAt, out var updatedAt))
                    {
                        var updatedAtLocal = _timezoneHelper.ConvertToLocalTime(updatedAt, userTimezone);
                        item.UpdatedAt = updatedAtLocal.ToString($"{userDateFormat} {userTimeFormat}");
                        item.UpdatedAtDate = updatedAtLocal.ToString(userDateFormat);
                        item.UpdatedAtTime = updatedAtLocal.ToString(userTimeFormat);
                    }

                    // Format DateAndTimeOfIncident - convert UTC to user's timezone
                    if (!string.IsNullOrEmpty(item.DateAndTimeOfIncident) && DateTime.TryParse(item.DateAndTimeOfIncident, out var dateAndTimeOfIncident))
                    {
                        var dateAndTimeOfIncidentLocal = _timezoneHelper.ConvertToLocalTime(dateAndTimeOfIncident, userTimezone);
                        item.DateAndTimeOfIncident = dateAndTimeOfIncidentLocal.ToString($"{userDateFormat} {userTimeFormat}");
                        item.DateAndTimeOfIncidentDate = dateAndTimeOfIncidentLocal.ToString(userDateFormat);
                        item.DateAndTimeOfIncidentTime = dateAndTimeOfIncidentLocal.ToString(userTimeFormat);
                        item.TimeOfIncident = dateAndTimeOfIncidentLocal.ToString(userTimeFormat); // TimeOfIncident is now same as DateAndTimeOfIncidentTime
                    }
                }
                catch (Exception ex)
                {
                    // Fields already rewritten for this item before the failure keep their new
                    // format. For example, if UpdatedAt conversion throws, CreatedAt stays
                    // formatted while the later fields stay raw.
                    _logger.LogWarning(ex, "Error formatting dates for incident {IncidentId}: {Message}", item?.Id, ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            // Reached mainly when the JWT extraction calls throw. Rethrowing sends the error to
            // the caller's catch, which returns a server error.
            _logger.LogError(ex, "Error in FormatDates: {Message}, StackTrace: {StackTrace}", ex.Message, ex.StackTrace);
            throw;
        }
    }

    /// <summary>
    /// Loads the incident by id and deletion flag only, then checks ownership against the parent id
    /// in memory. The timezone and file steps run only on an incident the caller owns.
    /// </summary>
    public async Task<ApiResult<IncidentResponse>> GetByIdAsync(Guid id)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();

            bool userExists = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync() is User;
            if (!userExists)
            {
                return ApiResult<IncidentResponse>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
            }
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

            var incident = await _context.Incidents
                .Include(i => i.CreatedBy)
                .Include(i => i.ReportedBy)
                .Include(i => i.InvestigatorUser)
                .Include(i => i.ComplianceDocuments)
                .FirstOrDefaultAsync(i => i.Id == id && !i.IsDeleted);

            if (incident == null)
            {
                // Also returned for soft-deleted incidents, because the query excludes rows where
                // IsDeleted is set.
                return ApiResult<IncidentResponse>.ResponseNotFound("Incident not found.");
            }

            // Ensure incident belongs to user
            if (incident.UserId != parentId)
            {
                // Uses the same message as a missing incident, so callers outside the owning
                // account cannot tell an existing foreign id from an unknown one.
                return ApiResult<IncidentResponse>.ResponseNotFound("Incident not found.");
            }

            var response = _mapper.Map<Domain.Entities.ComplianceManagement.Incident.Incident, IncidentResponse>(incident);
            // The collection expression builds a one-element list, which lets the single response
            // reuse the same in-place helpers as GetAllAsync.
            await SetFilesPaths([response]);
            FormatDates([response]);

            return ApiResult<IncidentResponse>.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
            // Same error shape as GetAllAsync: the inner exception's message if present, otherwise
            // the outer one.
            return ApiResult<IncidentResponse>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
