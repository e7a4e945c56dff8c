/*
 * Records security audit events for an organization and reads them back, either as entries grouped
 * by day for display or as an Excel export. LogAsync resolves the owning parent id, from the
 * explicit organization owner or else from the actor's parent, and saves one SecurityAuditLog row,
 * swallowing any failure. Both readers filter by that parent id and an optional inclusive date
 * range, newest first. They then convert each stored time to the caller's time zone and format it
 * with the date and time formats taken from the JWT. GetDateLabel and GetEventTypeDisplayName
 * supply the readable labels that both read paths use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Responses;
using elralin.Domain.Entities.SecurityAuditAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Result;
using elralin.Infrastructure.Services;
using System.Text.Json;

namespace elralin.Application.Services;

public class SecurityAuditLogService : ISecurityAuditLogService, IAppService
{
    private readonly DatabaseContext _context;
    private readonly IExtractParentService _extractParent;
    private readonly IDateTimeService _dateTimeService;
    private readonly ILogger<SecurityAuditLogService> _logger;
    /// <summary>
    /// Both the row times and "today" go through this converter, so day grouping and the
    /// Today/Yesterday labels compare dates in the same zone.
    /// </summary>
    private readonly ITimezoneHelper _timezoneHelper;
    private readonly IJWTService _jwtService;

    public SecurityAuditLogService(
        DatabaseContext context,
        IExtractParentService extractParent,
        IDateTimeService dateTimeService,
        ILogger<SecurityAuditLogService> logger,
        ITimezoneHelper timezoneHelper,
        IJWTService jwtService)
    {
        _context = context;
        _extractParent = extractParent;
        _dateTimeService = dateTimeService;
        _logger = logger;
        _timezoneHelper = timezoneHelper;
        _jwtService = jwtService;
    }

    /// <summary>
    /// Audit writing is best effort. The parent id decides whose log the row belongs to, and an
    /// event with neither an organization owner nor an actor is dropped with no write and no log
    /// message.
    /// </summary>
    public async Task LogAsync(SecurityAuditEventType eventType, string description, Guid? actorUserId = null, Guid? targetUserId = null, Guid? organizationOwnerId = null, object? payload = null)
    {
        try
        {
            Guid parentId;
            if (organizationOwnerId.HasValue)
                parentId = organizationOwnerId.Value;
            else if (actorUserId.HasValue)
                parentId = await _extractParent.GetParentIdAsync(actorUserId.Value);
            else
                return;

            // A null description is stored as an empty string. A payload of any shape is
            // serialized with default System.Text.Json options; without a payload the column stays
            // null.
            var entity = new SecurityAuditLog
            {
                UserId = parentId,
                ActorUserId = actorUserId,
                OccurredAt = _dateTimeService.Now,
                EventType = eventType,
                Description = description ?? string.Empty,
                PayloadJson = payload != null ? JsonSerializer.Serialize(payload) : null,
                TargetUserId = targetUserId
            };

            _context.SecurityAuditLogs.Add(entity);
            // SaveChangesAsync flushes every pending change tracked by this context, not only the
            // new audit row.
            await _context.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            // Failures, including a failed parent lookup, are logged as warnings and never
            // rethrown, so the caller's own operation continues even when the audit row is lost.
            _logger.LogWarning(ex, "Security audit log write failed for {EventType}: {Message}", eventType, ex.Message);
        }
    }

    public async Task<ApiResult<List<SecurityAuditLogGroupedResponse>>> GetSecurityAuditLogsAsync(
        Guid parentId,
        DateTime? from,
        DateTime? to,
        int? limit)
    {
        try
        {
            // Get user's timezone and format settings
            var userTimezone = _jwtService.ExtractTimezone() ?? "America/Los_Angeles";
            // Each setting falls back on its own when the token lacks it; the zone defaults to
            // America/Los_Angeles.
            var dateFormat = _jwtService.ExtractDateFormat() ?? "MM/dd/yyyy";
            var timeFormat = _jwtService.ExtractTimeFormat() ?? "hh:mm tt";

            // Ordering is set first and the optional range filters are added onto the ordered
            // query. Both bounds are inclusive and compare against the stored OccurredAt, not the
            // local time.
            var query = _context.SecurityAuditLogs
                .AsNoTracking()
                .Where(sal => sal.UserId == parentId)
                .Include(sal => sal.ActorUser)
                .Include(sal => sal.TargetUser)
                .OrderByDescending(sal => sal.OccurredAt);

            if (from.HasValue)
                query = (IOrderedQueryable<SecurityAuditLog>)query.Where(sal => sal.OccurredAt >= from.Value);
            if (to.HasValue)
                query = (IOrderedQueryable<SecurityAuditLog>)query.Where(sal => sal.OccurredAt <= to.Value);

            // Example: a null limit gives 500, a limit of 2000 gives 1000, and 50 gives 50. The
            // cap applies to rows before grouping, so the oldest day returned may be incomplete.
            var take = Math.Min(limit ?? 500, 1000);
            var logs = await query.Take(take).ToListAsync();

            // "Today" is the current date in the user's zone, so near midnight it can differ from
            // the server's date.
            var todayLocal = _timezoneHelper.ConvertToLocalTime(_dateTimeService.Now, userTimezone).Date;

            // Each row is converted once, and its local date and formatted strings are kept
            // together. Entry strings use the current culture, unlike the invariant-culture day
            // labels. Groups come newest day first, and entries within a day come newest first.
            var grouped = logs
                .Select(log =>
                {
                    var localDateTime = _timezoneHelper.ConvertToLocalTime(log.OccurredAt, userTimezone);
                    return new
                    {
                        Log = log,
                        LocalDate = localDateTime.Date,
                        OccurredAtStr = localDateTime.ToString($"{dateFormat} {timeFormat}"),
                        OccurredAtDateStr = localDateTime.ToString(dateFormat),
                        OccurredAtTimeStr = localDateTime.ToString(timeFormat)
                    };
                })
                .GroupBy(x => x.LocalDate)
                .OrderByDescending(g => g.Key)
                .Select(g => new SecurityAuditLogGroupedResponse
                {
                    DateLabel = GetDateLabel(g.Key, todayLocal, dateFormat),
                    DateSortKey = g.Key.ToString("yyyy-MM-dd"),
                    Entries = g.OrderByDescending(x => x.Log.OccurredAt).Select(x => new SecurityAuditLogEntryResponse
                    {
                        Id = x.Log.Id,
                        EventType = x.Log.EventType,
                        EventTypeDisplayName = GetEventTypeDisplayName(x.Log.EventType),
                        Description = x.Log.Description,
                        ActorUserName = x.Log.ActorUser != null ? $"{x.Log.ActorUser.FirstName} {x.Log.ActorUser.LastName}".Trim() : null,
                        TargetUserName = x.Log.TargetUser != null ? $"{x.Log.TargetUser.FirstName} {x.Log.TargetUser.LastName}".Trim() : null,
                        OccurredAt = x.OccurredAtStr,
                        OccurredAtDate = x.OccurredAtDateStr,
                        OccurredAtTime = x.OccurredAtTimeStr
                    }).ToList()
                })
                .ToList();

            return ApiResult.ResponseSuccess(grouped);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetSecurityAuditLogsAsync failed: {Message}", ex.Message);
            // Any failure, from the query or from formatting, becomes a server-error result
            // carrying the exception message instead of propagating.
            return (ApiResult<List<SecurityAuditLogGroupedResponse>>)ApiResult.ResponseServerError(ex.Message);
        }
    }

    /// <summary>
    /// Unlike the display query, the export has no row cap: every entry in the range is loaded into
    /// memory and written.
    /// </summary>
    public async Task<ApiResult<(byte[] Data, string FileName, string ContentType)>> ExportSecurityAuditLogsExcelAsync(
        Guid parentId,
        DateTime? from,
        DateTime? to)
    {
        try
        {
            // Get user's timezone and format settings
            var userTimezone = _jwtService.ExtractTimezone() ?? "America/Los_Angeles";
            var dateFormat = _jwtService.ExtractDateFormat() ?? "MM/dd/yyyy";
            var timeFormat = _jwtService.ExtractTimeFormat() ?? "hh:mm tt";

            var query = _context.SecurityAuditLogs
                .AsNoTracking()
                .Where(sal => sal.UserId == parentId)
                .Include(sal => sal.ActorUser)
                .Include(sal => sal.TargetUser)
                .OrderByDescending(sal => sal.OccurredAt);

            if (from.HasValue)
                query = (IOrderedQueryable<SecurityAuditLog>)query.Where(sal => sal.OccurredAt >= from.Value);
            if (to.HasValue)
                query = (IOrderedQueryable<SecurityAuditLog>)query.Where(sal => sal.OccurredAt <= to.Value);

            var logs = await query.ToListAsync();

            using (var package = new OfficeOpenXml.ExcelPackage())
            {
                var worksheet = package.Workbook.Worksheets.Add("Security Audit Logs");
                // Row 1 holds the headers; data rows start at row 2, one per log, in newest-first
                // order.
                worksheet.Cells[1, 1].Value = "Date";
                worksheet.Cells[1, 2].Value = "Time";
                worksheet.Cells[1, 3].Value = "Event Type";
                worksheet.Cells[1, 4].Value = "Description";
                worksheet.Cells[1, 5].Value = "Actor";
                worksheet.Cells[1, 6].Value = "Target User";

                int row = 2;
                foreach (var log in logs)
                {
                    var occurredAtLocal = _timezoneHelper.ConvertToLocalTime(log.OccurredAt, userTimezone);
                    worksheet.Cells[row, 1].Value = occurredAtLocal.ToString(dateFormat);
                    worksheet.Cells[row, 2].Value = occurredAtLocal.ToString(timeFormat);
                    worksheet.Cells[row, 3].Value = GetEventTypeDisplayName(log.EventType);
                    worksheet.Cells[row, 4].Value = log.Description;
                    // A missing actor or target becomes an empty cell. Trim removes the leftover
                    // space when one name part is empty.
                    worksheet.Cells[row, 5].Value = log.ActorUser != null ? $"{log.ActorUser.FirstName} {log.ActorUser.LastName}".Trim() : "";
                    worksheet.Cells[row, 6].Value = log.TargetUser != null ? $"{log.TargetUser.FirstName} {log.TargetUser.LastName}".Trim() : "";
                    row++;
                }

                var fileBytes = package.GetAsByteArray();
                // The file name is stamped with the server's UTC time, not the user's zone or
                // _dateTimeService.
                var fileName = $"SecurityAuditLogs_{DateTime.UtcNow:yyyyMMddHHmmss}.xlsx";
                return ApiResult.ResponseSuccess((fileBytes, fileName, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ExportSecurityAuditLogsExcelAsync failed: {Message}", ex.Message);
            return ApiResult.ResponseServerError<(byte[], string, string)>(ex.Message);
        }
    }

    /// <summary>
    /// Compares whole DateTime values, so callers pass date-only values from .Date. Formatting uses
    /// the invariant culture and is upper-cased, so month names in the format come out as
    /// upper-case English. "Today, " or "Yesterday, " is prefixed only for the two most recent
    /// local days; older days get the bare date.
    /// </summary>
    private static string GetDateLabel(DateTime date, DateTime todayLocal, string dateFormat)
    {
        if (date == todayLocal)
            return "Today, " + date.ToString(dateFormat, System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant();
        var yesterday = todayLocal.AddDays(-1);
        if (date == yesterday)
            return "Yesterday, " + date.ToString(dateFormat, System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant();
        return date.ToString(dateFormat, System.Globalization.CultureInfo.InvariantCulture).ToUpperInvariant();
    }

    /// <summary>
    /// Looks up the enum member by name through reflection on every call and returns the Name from
    /// its Display attribute. If the value has no matching field, such as an undefined number, or
    /// the attribute or its Name is missing, ToString is returned.
    /// </summary>
    private static string GetEventTypeDisplayName(SecurityAuditEventType eventType)
    {
        var field = eventType.GetType().GetField(eventType.ToString());
        if (field is null) return eventType.ToString();
        var attr = field.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false).FirstOrDefault() as System.ComponentModel.DataAnnotations.DisplayAttribute;
        return attr?.Name ?? eventType.ToString();
    }
}
