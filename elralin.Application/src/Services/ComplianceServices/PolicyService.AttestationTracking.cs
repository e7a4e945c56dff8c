/*
 * Manages policy attestation records and policy signatures for the compliance area, using the
 * shared EF Core context, AutoMapper and the current-user helpers of the partial PolicyService.
 * Every method first resolves the caller and returns Unauthorized if that user is not in the Users
 * table. Read methods load entities with their Policy and User navigations, map them to response
 * objects, then rewrite stored timestamps into the caller's timezone and date/time formats taken
 * from the JWT. Each method catches every exception, logs it, and returns a server error carrying
 * the inner exception's message when there is one, otherwise the outer message.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.UserAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Infrastructure.Services;
using elralin.Shared.Abstractions;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;

namespace elralin.Application.Services.ComplianceServices
{
    /// <summary>
    /// Handles all operations related to <see cref="AttestationTracking"/>, 
    /// including creating and retrieving attestation tracking records,
    /// and deleting policy signatures.
    /// </summary>
    /// <remarks>
    /// This service ensures traceability, validation, and error handling for
    /// all attestation management operations in the HIPAA compliance domain.
    /// </remarks>
    public partial class PolicyService : IPolicyService, IAppService
    {
        #region Delete Operation
        /// <summary>
        /// Deletes one compliance signature for the caller's account. The row must match both the
        /// given id and the parent id derived from the active user, so a signature that exists
        /// under another parent id gives the same NotFound as a missing one.
        /// </summary>
        public async Task<ApiResult> DeleteSignatureAsync(Guid id)
        {
            try
            {
                // GetActiveUserAsync yields null when no user can be resolved; that case stops
                // here before any signature lookup.
                var user = await GetActiveUserAsync();
                if (user is null)
                {
                    return ApiResult.ResponseUnauthorized("No active user session.");
                }

                // Signatures are stored against the parent account id rather than the individual
                // user id, so the lookup below filters on this value.
                Guid parentId = await _extractParent.GetParentIdAsync(user.Id);
                var signature = await _context.ComplianceSignatures
                .FirstOrDefaultAsync(ps => ps.Id == id && ps.UserId == parentId);

                if (signature is null)
                {
                    return ApiResult.ResponseNotFound("Policy signature not found.");
                }

                // Remove only marks the entity; nothing reaches the database until
                // SaveChangesAsync runs.
                _context.ComplianceSignatures.Remove(signature);

                // SaveChangesAsync returns the number of rows written; 1 means the delete happened
                // and 0 is reported as NotModified rather than success.
                int isSaved = await _context.SaveChangesAsync();
                return isSaved > 0
                    ? ApiResult.ResponseSuccess("Policy signature deleted successfully.")
                    : ApiResult.ResponseNotModified("Unable to delete policy signature.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                // When EF wraps a database error, the inner exception usually holds the useful
                // text, so it is preferred over the outer message.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
        #endregion

        #region Core Methods
        /// <summary>
        /// Creates one attestation record after three checks in order: request validation, an
        /// existing caller, and existing policy and user rows. Policy or user ids that do not exist
        /// are answered with Conflict, not NotFound.
        /// </summary>
        public async Task<ApiResult> CreateAttestationTrackingAsync(CreateAttestationTrackingRequest request)
        {
            try
            {
                // validate request model
                await request.ValidateAsync();
                // ValidateAsync must run first, because IsValid and ValidationResult are read from
                // the state it fills in.
                if (!request.IsValid)
                {
                    return ApiResult.ResponseBadRequest(new ErrorList(request.ValidationResult.Errors));
                }

                #region Extract and validate active user session
                // The caller's id comes from the current-user claims and is then confirmed against
                // the Users table; a missing row ends the request as Unauthorized.
                var userInfo = _currentUser.GetCurrentUser();
                var isActiveUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (isActiveUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                #endregion

                #region 3) validate against data integrity
                // The policy is checked only for existence here; its published or deleted state is
                // not examined.
                var isValidPolicyId = await _context.Policies.FirstOrDefaultAsync(p => p.Id == request.PolicyId);
                if (isValidPolicyId is null)
                {
                    return ApiResult.ResponseConflict($"No policy found against the provided policy id '{request.PolicyId}'");
                }

                // The user being attested is separate from the caller: UserId comes from the
                // request, while CreatedBy below records the caller.
                var user = await _context.Users.FirstOrDefaultAsync(u => u.Id == request.UserId);
                if (user is null)
                {
                    return ApiResult.ResponseConflict($"No user found against the provided user id '{request.UserId}'");
                }
                #endregion

                #region 4) Map domain model from request
                // AttestedAt is taken from the request as sent, while CreatedAt and UpdatedAt are
                // stamped from the date-time service at creation.
                var policyAttestation = new AttestationTracking
                {
                    PolicyId = request.PolicyId,
                    UserId = request.UserId,
                    AttestedAt = request.AttestedAt,
                    CreatedBy = userInfo.Id,
                    CreatedAt = _dateTimeService.Now,
                    UpdatedAt = _dateTimeService.Now
                };
                // Add followed by SaveChangesAsync writes the row. A database failure throws into
                // the catch block, so success is only returned after the save completes.
                _context.AttestationTrackings.Add(policyAttestation);
                var isSaved = await _context.SaveChangesAsync();

                #region notification
                // Trim drops the joining space when a name part is empty, for example FirstName
                // "Ann" and an empty LastName gives "Ann" instead of "Ann ".
                string userFullName = $"{user.FirstName} {user.LastName}".Trim();
                #endregion

                // The success message names the attested user, not the caller.
                return ApiResult.ResponseSuccess($"Attestation tracking created successfully for '{userFullName}'.");
                #endregion
            }
            catch (Exception ex)
            {
                // Log the error
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns one attestation by id with its timestamps rendered in the caller's timezone and
        /// formats. Soft-deleted records are treated as not found.
        /// </summary>
        public async Task<ApiResult<AttestationTrackingResponse>> GetAttestationTrackingByIdAsync(Guid id)
        {
            try
            {
                #region fetch authenitcated user info
                var userInfo = _currentUser.GetCurrentUser();
                var isActiveUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (isActiveUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                #endregion

                // Policy and User are eagerly loaded so their data is available to the mapping
                // into the response.
                AttestationTracking? isAttestationFound = await _context.AttestationTrackings.Include(x => x.Policy)
                                                           .Include(x => x.User)
                                                           .Where(at => at.Id == id && at.IsDeleted == false)
                                                           .FirstOrDefaultAsync();

                if (isAttestationFound is null)
                {
                    return ApiResult.ResponseNotFound($"No attestation tracking found on the server!");
                }

                // The response holds timestamps as strings, which is why each one is parsed back
                // with DateTime.TryParse before conversion below.
                AttestationTrackingResponse viewResponse = _mapper.Map<AttestationTrackingResponse>(isAttestationFound);

                #region convert response times to local with formats
                // Extract timezone from currente user
                string userTimezone = _jwtToken.ExtractTimezone();
                // Date and time formats are custom format strings from the token; the combined
                // field joins them with one space, so "MM/dd/yyyy" and "HH:mm" render as
                // "MM/dd/yyyy HH:mm".
                string dateFormat = _jwtToken.ExtractDateFormat();
                string timeFormat = _jwtToken.ExtractTimeFormat();

                // Convert CreatedAt, UpdatedAt, AttestedAt to local time
                if (!string.IsNullOrEmpty(viewResponse.CreatedAt) && DateTime.TryParse(viewResponse.CreatedAt, out var createdAt))
                {
                    // Each converted timestamp fills three fields: the combined string replaces
                    // the original, plus separate date-only and time-only strings.
                    DateTime CreatedAt_d = _timezoneHelper.ConvertToLocalTime(createdAt, userTimezone);
                    viewResponse.CreatedAt = CreatedAt_d.ToString(dateFormat + " " + timeFormat);
                    viewResponse.CreatedAtDate = CreatedAt_d.ToString(dateFormat);
                    viewResponse.CreatedAtTime = CreatedAt_d.ToString(timeFormat);
                }

                // An empty or unparseable value skips its block, leaving the mapped string
                // unchanged and the split Date/Time fields as the mapper left them.
                if (!string.IsNullOrEmpty(viewResponse.UpdatedAt) && DateTime.TryParse(viewResponse.UpdatedAt, out var updatedAt))
                {
                    DateTime UpdatedAt_d = _timezoneHelper.ConvertToLocalTime(updatedAt, userTimezone);
                    viewResponse.UpdatedAt = UpdatedAt_d.ToString(dateFormat + " " + timeFormat);
                    viewResponse.UpdatedAtDate = UpdatedAt_d.ToString(dateFormat);
                    viewResponse.UpdatedAtTime = UpdatedAt_d.ToString(timeFormat);
                }

                // AttestedAt goes through the same conversion, so all three displayed times share
                // the caller's timezone.
                if (!string.IsNullOrEmpty(viewResponse.AttestedAt) && DateTime.TryParse(viewResponse.AttestedAt, out var attestedAt))
                {
                    DateTime AttestedAt_d = _timezoneHelper.ConvertToLocalTime(attestedAt, userTimezone);
                    viewResponse.AttestedAt = AttestedAt_d.ToString(dateFormat + " " + timeFormat);
                    viewResponse.AttestedAtDate = AttestedAt_d.ToString(dateFormat);
                    viewResponse.AttestedAtTime = AttestedAt_d.ToString(timeFormat);
                }

                #endregion

                // Only reached when the record was found; the converted response is returned
                // as-is.
                return ApiResult.ResponseSuccess(viewResponse);
            }
            catch (Exception ex)
            {
                // Log the error
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// Returns every non-deleted attestation, unpaged and unfiltered, with the same per-field
        /// timezone conversion as the single-record lookup.
        /// </summary>
        public async Task<ApiResult<List<AttestationTrackingResponse>>> GetAttestationTrackingsAsync()
        {
            try
            {
                #region Extract and validate active user session
                var userInfo = _currentUser.GetCurrentUser();
                var isActiveUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (isActiveUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                #endregion

                // All matching rows are loaded into memory at once, together with their Policy and
                // User navigations.
                List<AttestationTracking>? isAttestationsFound = await _context.AttestationTrackings.Include(x => x.Policy)
                                              .Include(x => x.User)
                                              .Where(at => at.IsDeleted == false)
                                              .ToListAsync();
                if (isAttestationsFound is null)
                {
                    return ApiResult.ResponseNotFound($"No attestation tracking found on the server!");
                }

                // Mapping the whole list at once yields one response per entity in the same order.
                List<AttestationTrackingResponse> viewResponse = _mapper.Map<List<AttestationTrackingResponse>>(isAttestationsFound);

                #region convert response times to local with formats
                // Extract timezone from currente user
                string userTimezone = _jwtToken.ExtractTimezone();
                // The formats are read once and reused for every item in the loop.
                string dateFormat = _jwtToken.ExtractDateFormat();
                string timeFormat = _jwtToken.ExtractTimeFormat();

                // Convert times for each item in the list
                foreach (AttestationTrackingResponse? signature in viewResponse)
                {
                    // Convert CreatedAt, UpdatedAt, AttestedAt to local time
                    if (!string.IsNullOrEmpty(signature.CreatedAt) && DateTime.TryParse(signature.CreatedAt, out var createdAt))
                    {
                        // Converted per item exactly as in the single-record method, filling the
                        // combined, date-only and time-only fields.
                        DateTime CreatedAt_d = _timezoneHelper.ConvertToLocalTime(createdAt, userTimezone);
                        signature.CreatedAt = CreatedAt_d.ToString(dateFormat + " " + timeFormat);
                        signature.CreatedAtDate = CreatedAt_d.ToString(dateFormat);
                        signature.CreatedAtTime = CreatedAt_d.ToString(timeFormat);
                    }

                    // Items whose UpdatedAt is empty or fails to parse keep the mapped text.
                    if (!string.IsNullOrEmpty(signature.UpdatedAt) && DateTime.TryParse(signature.UpdatedAt, out var updatedAt))
                    {
                        DateTime UpdatedAt_d = _timezoneHelper.ConvertToLocalTime(updatedAt, userTimezone);
                        signature.UpdatedAt = UpdatedAt_d.ToString(dateFormat + " " + timeFormat);
                        signature.UpdatedAtDate = UpdatedAt_d.ToString(dateFormat);
                        signature.UpdatedAtTime = UpdatedAt_d.ToString(timeFormat);
                    }

                    if (!string.IsNullOrEmpty(signature.AttestedAt) && DateTime.TryParse(signature.AttestedAt, out var attestedAt))
                    {
                        // AttestedAt is the user-supplied time; it is converted with the same
                        // timezone as the audit timestamps.
                        DateTime AttestedAt_d = _timezoneHelper.ConvertToLocalTime(attestedAt, userTimezone);
                        signature.AttestedAt = AttestedAt_d.ToString(dateFormat + " " + timeFormat);
                        signature.AttestedAtDate = AttestedAt_d.ToString(dateFormat);
                        signature.AttestedAtTime = AttestedAt_d.ToString(timeFormat);
                    }
                }
                #endregion

                // An empty list still returns success here.
                return ApiResult.ResponseSuccess(viewResponse);
            }
            catch (Exception ex)
            {
                // Log the error
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
        #endregion

        #region Get Operations
        /// <summary>
        /// Pages attestations that match optional filters, newest first by CreatedAt. All supplied
        /// filters combine with AND.
        /// </summary>
        public async Task<ApiResult<PagedResult<AttestationTrackingResponse>>> GetFilteredAttestationTrackingsAsync(GetAttestationTrackingsRequest request)
        {
            try
            {
                #region Extract and validate active user session
                var userInfo = _currentUser.GetCurrentUser();
                var isActiveUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (isActiveUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                #endregion

                // Soft-deleted rows are excluded before any filter, and the descending CreatedAt
                // order is kept through the Where clauses added afterwards.
                var query = _context.AttestationTrackings
                      .Include(x => x.Policy)
                      .Include(x => x.User)
                      .Where(at => at.IsDeleted == false)
                      .OrderByDescending(at => at.CreatedAt)
                      .AsQueryable();

                #region Apply filters
                if (request.PolicyId.HasValue)
                {
                    // Each filter is applied only when the request supplies a value; a null value
                    // leaves the query unrestricted on that field.
                    query = query.Where(at => at.PolicyId == request.PolicyId.Value);
                }

                if (request.UserId.HasValue)
                {
                    query = query.Where(at => at.UserId == request.UserId.Value);
                }

                if (request.FromDate.HasValue)
                {
                    // FromDate and ToDate are both inclusive bounds on AttestedAt, and either may
                    // be given without the other.
                    query = query.Where(at => at.AttestedAt >= request.FromDate.Value);
                }

                if (request.ToDate.HasValue)
                {
                    query = query.Where(at => at.AttestedAt <= request.ToDate.Value);
                }

                // AttestationQueryType-based filtering for search
                if (!string.IsNullOrWhiteSpace(request.SearchQuery))
                {
                    // The free-text search is interpreted by QueryType; any other QueryType value
                    // adds no search condition.
                    switch (request.QueryType)
                    {
                        case GetAttestationTrackingsQueryType.Policy:
                            // Contains is translated to SQL here, so whether the match ignores
                            // case depends on the database collation.
                            query = query.Where(at => at.Policy.PolicyName.Contains(request.SearchQuery));
                            break;
                        case GetAttestationTrackingsQueryType.User:
                            // First and last names are joined with one space before matching, so
                            // "Ann Lee" can match across both parts.
                            query = query.Where(at => (at.User.FirstName + " " + at.User.LastName).Contains(request.SearchQuery));
                            break;
                        case GetAttestationTrackingsQueryType.Date:
                            // Only the date part is compared, so any time on that day matches;
                            // text that does not parse as a date silently applies no date filter.
                            if (DateTime.TryParse(request.SearchQuery, out var searchDate))
                            {
                                query = query.Where(at => at.AttestedAt.Date == searchDate.Date);
                            }
                            break;
                    }
                }
                #endregion

                // Paging runs on the filtered, ordered query, so TotalCount reflects the filters
                // and only one page of entities is loaded.
                var result = await query.ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page yields NotFound, which also covers a page number beyond the last
                // page.
                if (result.Items.Count == 0)
                {
                    return ApiResult.ResponseNotFound($"No attestation trackings found on the server!");
                }

                // Only the page's items are mapped; the paging counts are carried over from result
                // at the end.
                List<AttestationTrackingResponse> viewResponse = _mapper.Map<List<AttestationTrackingResponse>>(result.Items);

                #region convert response times to local with formats
                // Extract timezone from current user
                string userTimezone = _jwtToken.ExtractTimezone();
                // Unlike the other read methods, this loop rewrites only the combined strings and
                // leaves the separate Date and Time fields as the mapper produced them.
                string dateFormat = _jwtToken.ExtractDateFormat();
                string timeFormat = _jwtToken.ExtractTimeFormat();

                foreach (AttestationTrackingResponse item in viewResponse)
                {
                    // Convert CreatedAt, UpdatedAt, AttestedAt to local time
                    if (!string.IsNullOrEmpty(item.CreatedAt) && DateTime.TryParse(item.CreatedAt, out var createdAt))
                    {
                        // Conversion and formatting happen in one expression, replacing the mapped
                        // string only when it parses.
                        item.CreatedAt = _timezoneHelper.ConvertToLocalTime(createdAt, userTimezone).ToString(dateFormat + " " + timeFormat);
                    }
                    if (!string.IsNullOrEmpty(item.UpdatedAt) && DateTime.TryParse(item.UpdatedAt, out var updatedAt))
                    {
                        item.UpdatedAt = _timezoneHelper.ConvertToLocalTime(updatedAt, userTimezone).ToString(dateFormat + " " + timeFormat);
                    }
                    if (!string.IsNullOrEmpty(item.AttestedAt) && DateTime.TryParse(item.AttestedAt, out var attestedAt))
                    {
                        item.AttestedAt = _timezoneHelper.ConvertToLocalTime(attestedAt, userTimezone).ToString(dateFormat + " " + timeFormat);
                    }
                }
                #endregion

                // A new PagedResult pairs the mapped items with the original TotalCount,
                // PageNumber and PageSize.
                return ApiResult.ResponseSuccess(
                    new PagedResult<AttestationTrackingResponse>(viewResponse, result.TotalCount, result.PageNumber, result.PageSize)
                );
            }
            catch (Exception ex)
            {
                // Log the error
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        /// <summary>
        /// The account's published policies with how many of their assigned users have attested
        /// them; Attested keeps policies every assignee attested, NotAttested the others, Policy
        /// searches the name.
        /// </summary>
        public async Task<ApiResult<PagedResult<AttestationTrackingListResponse>>> GetHippaAttestationTrackingsAsync(GetHippaAttestationsRequest request)
        {
            // Counting and filtering happen in memory after two queries, because the Attested and
            // NotAttested filters depend on per-policy counts.
            try
            {
                var userInfo = _currentUser.GetCurrentUser();
                var activeUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == userInfo.Id);
                if (activeUser is null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }
                // Policies are scoped to the parent account id, so users sharing a parent see the
                // same policy list.
                var parentId = await _extractParent.GetParentIdAsync(activeUser.Id);

                // Only published, non-deleted policies of that account are loaded, newest first,
                // together with the category, creator and assignment rows used below.
                var policies = await _context.Policies
                    .Include(p => p.PolicyCategory)
                    .Include(p => p.CreatedBy)
                    .Include(p => p.PolicyUsers)
                    .Where(p => p.UserId == parentId && !p.IsDeleted && p.IsPublished)
                    .OrderByDescending(p => p.CreatedAt)
                    .ToListAsync();
                // The ids become a Contains filter, so all relevant attestations arrive in a
                // single query instead of one query per policy.
                var policyIds = policies.Select(p => p.Id).ToList();
                // Only PolicyId and UserId are projected, since counting needs nothing else.
                var attestations = await _context.AttestationTrackings
                    .Where(at => !at.IsDeleted && policyIds.Contains(at.PolicyId))
                    .Select(at => new { at.PolicyId, at.UserId })
                    .ToListAsync();

                var rows = policies.Select(p =>
                {
                    // Soft-deleted assignments are ignored and duplicate user ids collapse; a null
                    // PolicyUsers collection counts as zero assignees.
                    var assigned = p.PolicyUsers?.Where(pu => !pu.IsDeleted).Select(pu => pu.UserId).Distinct().ToList() ?? new List<Guid>();
                    // Only distinct users who are still assigned count. With assigned {A, B} and
                    // attestations by A, A and C, Attested is 1, so Progress reads "1/2".
                    var attested = attestations.Where(a => a.PolicyId == p.Id && assigned.Contains(a.UserId)).Select(a => a.UserId).Distinct().Count();
                    return (Policy: p, Assigned: assigned.Count, Attested: attested);
                });
                // A policy with no assignees has Assigned 0, so it passes neither Attested nor
                // NotAttested and appears only with the other query types. Four of four attested
                // counts as Attested; three of four counts as NotAttested.
                rows = request.QueryType switch
                {
                    GetHippaAttestationsRequestQueryType.Attested => rows.Where(r => r.Assigned > 0 && r.Attested == r.Assigned),
                    GetHippaAttestationsRequestQueryType.NotAttested => rows.Where(r => r.Attested < r.Assigned),
                    GetHippaAttestationsRequestQueryType.Policy when !string.IsNullOrWhiteSpace(request.SearchQuery) =>
                        rows.Where(r => r.Policy.PolicyName != null && r.Policy.PolicyName.Contains(request.SearchQuery.Trim(), StringComparison.OrdinalIgnoreCase)),
                    _ => rows
                };

                // rows is lazily evaluated, so ToList runs the counting and filtering here; the
                // list is then wrapped as a queryable to reuse the shared paging extension.
                var page = await rows.ToList().AsQueryable().ToPagedResultAsync(request.PageNumber, request.PageSize);
                string userTimezone = _jwtToken.ExtractTimezone();
                string dateFormat = _jwtToken.ExtractDateFormat();
                string timeFormat = _jwtToken.ExtractTimeFormat();
                var items = page.Items.Select(r =>
                {
                    // Policy.CreatedAt is converted directly from the entity, so no string parsing
                    // is involved, unlike the mapped attestation responses.
                    var createdAt = _timezoneHelper.ConvertToLocalTime(r.Policy.CreatedAt, userTimezone);
                    return new AttestationTrackingListResponse
                    {
                        PolicyId = r.Policy.Id,
                        PolicyName = r.Policy.PolicyName,
                        PolicyCategory = r.Policy.PolicyCategory?.Category,
                        Progress = $"{r.Attested}/{r.Assigned}",
                        CreatedByName = r.Policy.CreatedBy is null ? string.Empty : $"{r.Policy.CreatedBy.FirstName} {r.Policy.CreatedBy.LastName}",
                        CreatedAt = createdAt.ToString(dateFormat + " " + timeFormat),
                        CreatedAtDate = createdAt.ToString(dateFormat),
                        CreatedAtTime = createdAt.ToString(timeFormat),
                        Type = r.Policy.TypeId.ToString()
                    };
                }).ToList();

                // The page counts come from the in-memory paging, so TotalCount reflects the
                // QueryType filter. An empty page is returned as success, not NotFound.
                return ApiResult<PagedResult<AttestationTrackingListResponse>>.ResponseSuccess(
                    new PagedResult<AttestationTrackingListResponse>(items, page.TotalCount, page.PageNumber, page.PageSize));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                // Errors in the in-memory steps are caught and reported the same way as database
                // errors.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
        #endregion
    }
}
