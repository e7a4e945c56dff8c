/*
 * Lists, reports and reassigns incidents, always scoped to the caller's parent account. Each
 * public method resolves the caller through _currentUser, confirms that user row exists in
 * _context, then derives a parent id that serves as the tenant key stored in Incident.UserId.
 * Listing stacks optional filters on one IQueryable, pages it, maps the page with AutoMapper and
 * post-processes the mapped items. Reporting routes the incident to an investigator, saves it to
 * obtain its Id, sends notifications, then uploads any attached files. Reassignment checks that
 * the new investigator is an active compliance officer of the same parent before saving and
 * writing an audit entry.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MediatR;
using Newtonsoft.Json;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.Incident;
using elralin.Application.Responses.ComplianceManagement;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.User;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using Google.Cloud.Storage.V1;
using Microsoft.Extensions.Configuration;

using elralin.Domain.ValueObjects;
using elralin.Shared.Enums;
using elralin.Domain.Entities.OrganizationAggregate;

namespace elralin.Application.Services
{
    /// <summary>
    /// Service for managing incidents
    /// </summary>
    public partial class IncidentService : IIncidentService, IAppService
    {
        /// <summary>
        /// Retrieves all incidents based on the provided filter (Activity Log)
        /// </summary>
        /// <param name="request"> Request to retrieve all incidents </param>
        /// <returns> Response containing the result of the operation </returns>
        public async Task<ApiResult<Shared.Responses.PagedResult<IncidentResponse>>> GetAllIncidentsByFilter(GetAllIncidentsRequest request)
        {
            // Failures become ApiResult values instead of exceptions: a FormatException maps to
            // bad request, and every other caught type maps to server error.
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                // A current-user identity alone is not enough; without a matching Users row the
                // call returns Unauthorized before any incident is read.
                var userdata = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (userdata is null)
                {
                    return ApiResult<Shared.Responses.PagedResult<IncidentResponse>>.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                // Incidents are stored under the parent id, so every user sharing that parent sees
                // the same set of incidents.
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);
                // Soft-deleted rows are excluded here, and the related users and documents are
                // loaded with the incidents so they are available when the page is mapped.
                IQueryable<Domain.Entities.ComplianceManagement.Incident.Incident> incidentquery = _context.Incidents
                                .Include(u => u.CreatedBy)
                                .Include(u => u.ReportedBy)
                                .Include(u => u.InvestigatorUser)
                                .Include(d => d.ComplianceDocuments)
                                .Where(p => p.IsDeleted == false && p.UserId == parentId);

                // Each optional filter adds another Where, so all supplied filters must match
                // together; a null value leaves that field unfiltered.
                if (request.InvestigatorId.HasValue)
                {
                    incidentquery = incidentquery.Where(p => p.InvestigatorUserId == request.InvestigatorId.Value);
                }

                if (request.IncidentType.HasValue)
                {
                    incidentquery = incidentquery.Where(p => p.IncidentType == request.IncidentType.Value);
                }

                if (request.Status.HasValue)
                {
                    incidentquery = incidentquery.Where(p => p.Status == request.Status.Value);
                }

                if (request.StartDate.HasValue)
                {
                    // The start value is truncated to midnight, so the whole start day is included
                    // whatever time of day was sent.
                    incidentquery = incidentquery.Where(p => p.DateReported >= request.StartDate.Value.Date);
                }

                if (request.EndDate.HasValue)
                {
                    // The end bound is exclusive at the next midnight; an EndDate of the 5th at
                    // 14:00 becomes less than the 6th at 00:00, so the whole 5th is included.
                    var endDate = request.EndDate.Value.Date.AddDays(1);
                    incidentquery = incidentquery.Where(p => p.DateReported < endDate);
                }

                // Despite the query type's name, this search filters DateAndTimeOfIncident, over a
                // one-day window from the parsed date's midnight up to, but not including, the
                // next midnight.
                if (request.QueryType == GetAllIncidentsRequestQueryType.DateReported &&
                    DateTime.TryParse(request.SearchQuery, out var parsedDate))
                {
                    var startDate = parsedDate.Date;
                    var endDate = startDate.AddDays(1);
                    incidentquery = incidentquery.Where(p =>
                        p.DateAndTimeOfIncident >= startDate &&
                        p.DateAndTimeOfIncident < endDate);
                }
                else if (request.QueryType == GetAllIncidentsRequestQueryType.DateReported)
                {
                    // A DateReported search whose text does not parse, including an empty one,
                    // returns no rows rather than ignoring the search.
                    incidentquery = incidentquery.Where(p => false);
                }

                // The All type or an empty search skips text matching; DateReported also reaches
                // this switch and falls to the default case, because it was handled above.
                if (request.QueryType != GetAllIncidentsRequestQueryType.All && !string.IsNullOrEmpty(request.SearchQuery))
                {
                    switch (request.QueryType)
                    {
                        case GetAllIncidentsRequestQueryType.ReportedBy:
                            // Matches against the lower-cased "First Last" string using the
                            // trimmed search; "n sm" matches Ann Smith, but a user missing either
                            // name never matches.
                            incidentquery = incidentquery.Where(p =>
                                p.ReportedBy != null &&
                                !string.IsNullOrEmpty(p.ReportedBy.FirstName) &&
                                !string.IsNullOrEmpty(p.ReportedBy.LastName) &&
                                (p.ReportedBy.FirstName + " " + p.ReportedBy.LastName).ToLower()
                                .Contains(request.SearchQuery.Trim().ToLower()));
                            break;
                        case GetAllIncidentsRequestQueryType.Title:
                            // Title matching is case-insensitive, but unlike the reported-by
                            // search the search text is not trimmed.
                            incidentquery = incidentquery.Where(p =>
                            !string.IsNullOrEmpty(p.Title) &&
                            p.Title.ToLower().Contains(request.SearchQuery.ToLower()));
                            break;
                        case GetAllIncidentsRequestQueryType.Status:
                            // The status search must be the enum's numeric value written as text;
                            // non-numeric text or a number outside IncidentStatusEnum yields no
                            // rows.
                            if (int.TryParse(request.SearchQuery, out var statusValue) &&
                                Enum.IsDefined(typeof(IncidentStatusEnum), statusValue))
                            {
                                var statusEnum = (IncidentStatusEnum)statusValue;
                                incidentquery = incidentquery.Where(p => p.Status == statusEnum);
                            }
                            else
                            {
                                incidentquery = incidentquery.Where(p => false);
                            }
                            break;
                        case GetAllIncidentsRequestQueryType.IncidentNo:
                            // Incident numbers match by case-insensitive substring, so a partial
                            // number finds every incident that contains it.
                            incidentquery = incidentquery.Where(p => 
                                !string.IsNullOrEmpty(p.IncidentNumber) &&
                                p.IncidentNumber.ToLower().Contains(request.SearchQuery.ToLower()));
                            break;
                        default:
                            break;
                    }
                }

                // Newest-first ordering is applied before paging so page boundaries follow
                // CreatedAt consistently.
                var incidents = await incidentquery
                .OrderByDescending(q => q.CreatedAt)
                .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page, including a page number past the last page, is reported as
                // NotFound rather than as a success with zero items.
                if (incidents.Items.Count == 0)
                {
                    return ApiResult<Shared.Responses.PagedResult<IncidentResponse>>.ResponseNotFound("No incidents found.");
                }

                List<IncidentResponse> responses = _mapper.Map<List<IncidentResponse>>(incidents.Items);

                // The mapped items are rewrapped with the original page's total count and paging
                // values, so clients still see the full result size.
                var incidentsResponse = new Shared.Responses.PagedResult<IncidentResponse>(responses, incidents.TotalCount, incidents.PageNumber, incidents.PageSize);

                // Both post-processing steps act on the mapped response objects, not on the
                // tracked entities.
                await SetFilesPaths(incidentsResponse.Items);
                FormatDates(incidentsResponse.Items);

                return ApiResult<Shared.Responses.PagedResult<IncidentResponse>>.ResponseSuccess(incidentsResponse);
            }
            catch (NullReferenceException ex)
            {
                _logger.LogError(ex, "NullReferenceException in GetAllIncidentsByFilter. Request: {@Request}, StackTrace: {StackTrace}", request, ex.StackTrace);
                return ApiResult<Shared.Responses.PagedResult<IncidentResponse>>.ResponseServerError("An error occurred while processing the request. Please check the logs for details.");
            }
            catch (FormatException ex)
            {
                // The null-conditional reads keep this log call from throwing again if request
                // itself is null.
                _logger.LogError(ex, "FormatException in GetAllIncidentsByFilter. Request: {@Request}, SearchQuery: {SearchQuery}, QueryType: {QueryType}, StackTrace: {StackTrace}", request, request?.SearchQuery, request?.QueryType, ex.StackTrace);
                return ApiResult<Shared.Responses.PagedResult<IncidentResponse>>.ResponseBadRequest($"Invalid search query format for query type '{request?.QueryType}'. Please check your search parameters.");
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogError(ex, "InvalidOperationException in GetAllIncidentsByFilter. Request: {@Request}, StackTrace: {StackTrace}", request, ex.StackTrace);
                return ApiResult<Shared.Responses.PagedResult<IncidentResponse>>.ResponseServerError("An error occurred while processing the request. Please check the logs for details.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error in GetAllIncidentsByFilter. Request: {@Request}, Message: {Message}, InnerException: {InnerException}, StackTrace: {StackTrace}", 
                    request, ex.Message, ex.InnerException?.Message, ex.StackTrace);
                // The caller receives the inner exception's message when one exists, otherwise the
                // outer message.
                return ApiResult<Shared.Responses.PagedResult<IncidentResponse>>.ResponseServerError($"{ex.InnerException?.Message ?? ex.Message}");
            }
        }

        /// <summary>
        /// Uploads a single supportive document for an incident and returns the storage info.
        /// </summary>
        /// <param name="file">The uploaded file.</param>
        /// <returns>A tuple containing the unique file identifier and the original file name.</returns>
        private async Task<(string UniqueFileName, string OriginalFileName)> UploadIncidentDocument(IFormFile file)
        {
            // The object key keeps the original name after a new GUID prefix, under the
            // HIPPA_COMPLIANCE folder; the original name is kept only for display.
            var uniqueFileName = $"HIPPA_COMPLIANCE/{Guid.NewGuid()}_{Path.GetFileName(file.FileName)}";
            // Path.GetFileName drops any directory part of the client-supplied name from the key;
            // if the upload throws, the exception reaches the caller's catch.
            await _fileStorage.UploadFileAsync(file, uniqueFileName);
            // The second value is the raw client file name, not the stripped one used in the key.
            return (uniqueFileName, file.FileName);
        }


        public async Task<ApiResult<Shared.Responses.PagedResult<IncidentResponse>>> GetAllIncidentsAsync(GetAllIncidentsRequest request)
        {
             // Delegates unchanged to GetAllIncidentsByFilter, so both entry points behave
             // identically.
             return await GetAllIncidentsByFilter(request);
        }

        public async Task<ApiResult> ReportIncidentAsync(ReportIncidentRequest request)
        {
            try
            {
                // Validation runs before any database work, and its errors are returned together
                // as one bad-request list.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // The incident time comes from the request, while the reported time is the
                // server's current UTC time.
                var dateTimeOfIncident = request.DateOfIncident;
                var dateReported = DateTime.UtcNow;

                // The investigator and CC users are chosen from the reporter and the incident type
                // before the incident exists.
                var routingResult = await _routingService.RouteIncidentAsync(user.Id, request.IncidentType);

                // The incident number is derived from the same UTC timestamp that is stored as
                // DateReported.
                var incidentNumber = GenerateIncidentNumber(dateReported);

                // New incidents always start Open; the reporter is recorded as both creator and
                // reporter, and UserId holds the parent tenant key.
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
                    Status = IncidentStatusEnum.Open,
                    UserId = parentId
                };

                _context.Incidents.Add(incident);
                // This first save assigns incident.Id, which the notifications and the document
                // rows below both need.
                await _context.SaveChangesAsync();

                // Notifications go out only after the incident is saved; if they throw, the
                // incident stays persisted but the caller receives a server error.
                await _routingService.CreateAssignmentNotificationsAsync(
                    incident.Id,
                    incidentNumber,
                    request.Title,
                    routingResult.AssignedInvestigatorId,
                    routingResult.CcUserIds,
                    user.Id);

                // The dashboard is notified before any documents are uploaded.
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();

                if (request.SupportiveDocuments != null && request.SupportiveDocuments.Any())
                {
                    foreach (var file in request.SupportiveDocuments)
                    {
                        // Zero-length files are skipped without an error.
                        if (file.Length > 0)
                        {
                            var (uniqueFileName, originalFileName) = await UploadIncidentDocument(file);

                            if (!string.IsNullOrEmpty(uniqueFileName) && !string.IsNullOrEmpty(originalFileName))
                            {
                                var complianceDocument = new ComplianceDocument
                                {
                                    CreatedById = user.Id,
                                    FileName = originalFileName,
                                    UniqueFileName = uniqueFileName,
                                    IncidentId = incident.Id,
                                    EntityType = Shared.Enums.ComplianceManagement.EntityTypeEnum.Incident,
                                    UserId = parentId,
                                    CreatedAt = DateTime.UtcNow
                                };

                                // Document rows are only queued here and are written together by
                                // the save after the loop; an upload failure midway leaves earlier
                                // files in storage without saved rows.
                                _context.ComplianceDocuments.Add(complianceDocument);
                            }
                        }
                    }
                    await _context.SaveChangesAsync();
                }

                return ApiResult.ResponseCreated("Incident reported successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError($"{ex.InnerException?.Message ?? ex.Message}");
            }
        }

        public async Task<ApiResult> ReassignIncidentAsync(ReassignIncidentRequest request)
        {
            try
            {
                // Same validate-first pattern as reporting: nothing is read or changed when the
                // request is invalid.
                await request.ValidateAsync();
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                var userInfo = _currentUser.GetCurrentUser();
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // The parent id is resolved through a new ExtractParentService built over the same
                // context, from the loaded user's Id.
                var extractParentService = new ExtractParentService(_context);
                var parentId = await extractParentService.GetParentIdAsync(user.Id);

                // Incidents of another parent or soft-deleted incidents read as not found, so no
                // cross-tenant incident can be reassigned.
                var incident = await _context.Incidents
                    .FirstOrDefaultAsync(i => i.Id == request.IncidentId && !i.IsDeleted && i.UserId == parentId);
                if (incident is null)
                {
                    return ApiResult.ResponseNotFound("Incident not found.");
                }

                // This lookup is global and only proves the user exists; the tenant and role check
                // follows.
                var investigator = await _context.Users
                    .FirstOrDefaultAsync(u => u.Id == request.NewInvestigatorUserId);
                if (investigator is null)
                {
                    return ApiResult.ResponseNotFound("Investigator not found.");
                }

                // The target must have a compliance officer record whose user is the parent or a
                // child of it, whose role belongs to the parent, and whose status is Active.
                var isComplianceOfficer = await _context.ComplianceOfficers
                    .Include(co => co.User)
                    .Include(co => co.ComplianceRole)
                    .AnyAsync(co =>
                        co.ComplianceUserId == request.NewInvestigatorUserId &&
                        (co.User.ParentId == parentId || co.User.Id == parentId) &&
                        co.ComplianceRole.UserId == parentId &&
                        co.User.Status == UserStatus.Active);

                if (!isComplianceOfficer)
                {
                    return ApiResult.ResponseBadRequest("The assigned investigator must be a compliance officer (Privacy Officer, Security Officer, or Compliance Officer) from your organization.");
                }

                // The previous investigator is captured before the overwrite so the audit entry
                // can record both the old and the new values.
                var oldInvestigatorId = incident.InvestigatorUserId;
                incident.InvestigatorUserId = request.NewInvestigatorUserId;
                incident.UpdatedAt = DateTime.UtcNow;

                _context.Incidents.Update(incident);
                // The change is saved before the audit call, so a failing audit leaves the
                // reassignment in place while returning a server error.
                await _context.SaveChangesAsync();

                await _context.Entry(incident)
                    .Reference(i => i.InvestigatorUser)
                    .LoadAsync();

                // The audit entry records who reassigned the incident, from whom, to whom, and the
                // reason taken from the request.
                await _auditLogService.LogReassignmentAsync(
                    incident.Id,
                    user.Id,
                    oldInvestigatorId,
                    request.NewInvestigatorUserId,
                    request.Reason);

                return ApiResult.ResponseSuccess("Incident reassigned successfully.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in IncidentService: {Message}", ex.Message);
                return ApiResult.ResponseServerError($"{ex.InnerException?.Message ?? ex.Message}");
            }
        }
    }
}
