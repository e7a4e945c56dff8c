/*
 * Builds the investigation view of an incident. It checks that the caller matches a stored user,
 * loads the non-deleted incident, then reads the non-deleted investigation notes scoped to the
 * caller's parent id, newest first. For each note it runs a separate attachment query, derives a
 * display file name from each stored path and requests a file URL from storage. Note times are
 * converted to the token's timezone and formatted with the token's date and time formats. Failures
 * outside the per-attachment URL lookup are logged and returned as a server error.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.MediaAttachmentAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using System.IO;
using System.Security.Cryptography;

namespace elralin.Application.Services;
public partial class IncidentService : IIncidentService, IAppService
{
    public async Task<ApiResult<InvestigationResponse>> GetInvestigationAsync(Guid incidentId)
    {
        try
        {
            var userInfo = _currentUser.GetCurrentUser();
            var authUser = await _context.Users.FirstOrDefaultAsync(query => query.Id == userInfo.Id);
            
            if (authUser is null)
                        return ApiResult.ResponseUnauthorized( "There is no active user session found. Please log in to continue.");

            var incident = await _context.Incidents.FirstOrDefaultAsync(i => i.Id == incidentId && !i.IsDeleted);
            if (incident is null)
                return ApiResult.ResponseNotFound("Incident not found.");

            // Notes and attachments below are filtered by this parent id, not by the caller's own
            // id.
            var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
            var timezone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat();
            var timeFormat = _jwtToken.ExtractTimeFormat();

            var notesData = await _context.InvestigationNotes
                .Include(n => n.CreatedBy)
                .Where(n => n.IncidentId == incidentId && !n.IsDeleted && n.UserId == parentId)
                .OrderByDescending(n => n.CreatedAt)
                .ToListAsync();

            var notes = new List<InvestigationNoteResponse>();
            foreach (var note in notesData)
            {
                // Attachments are linked to a note by its id plus the entity type name
                // "InvestigationNote". One query runs per note.
                var attachments = await _context.MediaAttachments
                    .Where(a => a.MediaAttachmentableId == note.Id &&
                                a.MediaAttachmentableType == typeof(InvestigationNote).Name &&
                                !a.IsDeleted &&
                                a.UserId == parentId)
                    .ToListAsync();

                var fileUrls = new List<DocumentFileResponse>();
                foreach (var attachment in attachments)
                {
                    string filename = string.Empty;
                    var path = attachment.FilePath;

                    if (!string.IsNullOrEmpty(path))
                    {
                        var fileName = Path.GetFileName(path);
                        // The display name drops everything up to the first underscore. For
                        // example, "abc_report_final.pdf" splits into three parts, and rejoining
                        // all but the first gives "report_final.pdf". A name without an underscore
                        // is used whole, and an empty path leaves the name empty.
                        if (fileName.Contains("_"))
                        {
                            var parts = fileName.Split('_');
                            if (parts.Length > 1)
                                filename = string.Join("_", parts.Skip(1));
                        }
                        else
                        {
                            filename = fileName;
                        }
                    }

                    try
                    {
                        // The response is dynamic, so Status and Location are resolved at runtime.
                        // Only a 200 status adds a URL, and any exception here is swallowed, so
                        // that attachment is simply left out.
                        dynamic fileUrlResponse = await _fileStorage.GetFileUrlAsync(path, 30);
                        if (fileUrlResponse.Status == 200)
                        {
                            // The extension is stored without its dot, so "report.pdf" gives
                            // "pdf". A name with no extension gives an empty string.
                            fileUrls.Add(new DocumentFileResponse
                            {
                                Url = fileUrlResponse.Location,
                                FileName = filename,
                                ExtensionType = Path.GetExtension(filename)?.TrimStart('.') ?? string.Empty,
                            });
                        }
                    }
                    catch { }
                }

                var dt = _timezoneHelper.ConvertToLocalTime(note.CreatedAt, timezone);
                // CreatedBy is built from the included user's first and last names, trimmed, and
                // falls back to "Unknown" when no user is loaded.
                notes.Add(new InvestigationNoteResponse
                {
                    Id = note.Id,
                    Note = note.Note,
                    CreatedBy = note.CreatedBy != null ? $"{note.CreatedBy.FirstName} {note.CreatedBy.LastName}".Trim() : "Unknown",
                    CreatedById = note.CreatedById,
                    CreatedAt = dt.ToString($"{dateFormat} {timeFormat}"),
                    CreatedAtDate = dt.ToString(dateFormat),
                    CreatedAtTime = dt.ToString(timeFormat),
                    FileUrls = fileUrls
                });
            }

            // Files is always returned empty. Attachments reach the caller only through each
            // note's FileUrls.
            var response = new InvestigationResponse
            {
                IncidentId = incidentId,
                Notes = notes,
                Files = new List<InvestigationFileResponse>()
            };

            return ApiResult.ResponseSuccess(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
            // The inner exception's message is returned when one exists, otherwise the outer
            // exception's message.
            return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
        }
    }
}
