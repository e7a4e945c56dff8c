#region [Namespace] 
using AutoMapper;
using FluentValidation;
using Infrastructure.Data.Specifications;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using elralin.Application.Interfaces;
using elralin.Application.Requests.ComplianceManagement.HIPPA_Compliance.Policy;
using elralin.Application.Responses.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.CertificateAggregate;
using elralin.Domain.Entities.ComplianceManagement.HIPPA_Compliance;
using elralin.Domain.Entities.ComplianceManagement.Incident;
using elralin.Domain.Entities.OrganizationAggregate;
using elralin.Domain.Entities.TeamAggregate;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Interfaces;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Responses;
using elralin.Shared.Result;
using System.IdentityModel.Tokens.Jwt;
using System.Linq.Expressions;
using System.Security.Claims;
using static elralin.Application.Helpers.Procedures;
#endregion

namespace elralin.Application.Services.ComplianceServices
{
    /// <summary>
    /// Provides operations for retrieving and validating policies in the compliance module.
    /// </summary>
    /// <remarks>The methods are designed to support asynchronous operations and return results in a paged
    /// format for scalability.</remarks>
    public partial class PolicyService : IPolicyService, IAppService
    {
        /// <summary>
        /// Asynchronously retrieves a paginated list of policies based on the specified request parameters.
        /// </summary>
        /// <remarks>The policies returned are determined by the status, filtering and pagination options
        /// specified in the <paramref name="request"/> parameter. Text filters support partial matches.
        /// Pagination is controlled by the PageNumber and PageSize properties of the request. The operation
        /// returns an error result if no user session is active or if an unexpected error occurs during
        /// retrieval.</remarks>
        /// <param name="request">An object containing the status, query type, search query and pagination
        /// settings used to filter and page the results. Cannot be null.</param>
        /// <returns>An ApiResult containing a paginated collection of policies that match the specified criteria. If no
        /// policies are found, the result will indicate a not found response.</returns>
        public async Task<ApiResult<PagedResult<PolicyResponse>>> GetAllPoliciesAsync(GetPoliciesRequest request)
        {
            // Every failure below is turned into a server-error result, so this method does not
            // throw to its caller.
            try
            {
                var activeUser = await this.GetActiveUserAsync();

                // Without an active user no query runs and an unauthorized result is returned.
                if (activeUser is null)
                    return ApiResult<PagedResult<PolicyResponse>>
                        .ResponseUnauthorized("No active user session.");

                #region [Query] 
                // Split queries load each included collection in its own SQL statement, which
                // keeps the users, teams and departments joins from multiplying rows.
                var query = _context.Policies
                    .AsSplitQuery()
                    .Include(p => p.CreatedBy)
                    .Include(p => p.PolicyCategory)
                    .Include(p => p.PolicyType)
                    .Include(p => p.ComplianceDocument)
                    .Include(p => p.ComplianceSignature)
                    .Include(p => p.ComplianceSignature.ProviderSignature)
                    .Include(p => p.ComplianceSignature.SenderSignature)
                    .Include(p => p.PolicyUsers).ThenInclude(p => p.User)
                    .Include(p => p.PolicyTeams).ThenInclude(p => p.Team)
                    .Include(p => p.PolicyDepartments).ThenInclude(p => p.Department)
                    .AsQueryable();
                #endregion

                #region [Apply Filters] 
                // Any status value other than Published or Draft leaves the query unfiltered by
                // publication state.
                query = request.Policy switch
                {
                    PolicyEnum.Published => query.Where(p => p.IsPublished),
                    PolicyEnum.Draft => query.Where(p => !p.IsPublished),
                    _ => query
                };

                // Additional filtering logic based on request parameters
                if (request.QueryType == GetPoliciesRequestQueryType.CreatedAt)
                {
                    // A null, empty or unparseable search yields no rows rather than every policy,
                    // so a bad date never widens the result.
                    if (!string.IsNullOrEmpty(request.SearchQuery) && DateTime.TryParse(request.SearchQuery, out var parsedDate))
                    {
                        // The parsed time of day is dropped, so the filter covers the whole
                        // calendar day in the user's timezone, as the listing shows it. For
                        // example, "2024-03-05 14:30" gives the range from local 00:00 on the 5th
                        // up to, but not including, local 00:00 on the 6th.
                        var probe = DateTime.SpecifyKind(parsedDate.Date.AddHours(12), DateTimeKind.Utc);
                        var offset = _timezoneHelper.ConvertToLocalTime(probe, _jwtToken.ExtractTimezone() ?? "America/Los_Angeles") - probe;
                        var startDate = DateTime.SpecifyKind(parsedDate.Date - offset, DateTimeKind.Utc);
                        var endDate = startDate.AddDays(1);

                        // The end bound is exclusive, so a policy created exactly at midnight
                        // belongs to the following day only.
                        query = query.Where(p => p.CreatedAt >= startDate && p.CreatedAt < endDate);
                    }
                    else
                    {
                        // Fallback: if parse fails, match nothing
                        query = query.Where(p => false);
                    }
                }

                if (request.QueryType is not GetPoliciesRequestQueryType.All)
                {
                    // A missing search text becomes empty, so the Trim calls below cannot throw.
                    // An empty pattern "%%" matches every non-null value in the Like filters.
                    request.SearchQuery ??= string.Empty;

                    // When QueryType is CreatedAt, no arm below matches and the default keeps the
                    // date range set above, so the date filter is not applied twice.
                    query = request.QueryType switch
                    {
                        GetPoliciesRequestQueryType.PolicyName => query.Where(p => EF.Functions.Like(p.PolicyName, string.Format("%{0}%", request.SearchQuery.Trim()))),
                        GetPoliciesRequestQueryType.PolicyCategory => query.Where(p => EF.Functions.Like(p.PolicyCategory.Category, string.Format("%{0}%", request.SearchQuery.Trim()))),
                        GetPoliciesRequestQueryType.PolicyType => query.ApplyEnumFilter(request.SearchQuery.Trim(), (Expression<Func<Domain.Entities.ComplianceManagement.HIPPA_Compliance.Policy, PolicyTypes>>)(p => p.TypeId), typeof(PolicyTypes)),
                        GetPoliciesRequestQueryType.Progress => query.Where(p => EF.Functions.Like(p.Progress, string.Format("%{0}%", request.SearchQuery.Trim()))),
                        GetPoliciesRequestQueryType.CreatedBy => query.Where(p => EF.Functions.Like(p.CreatedBy.FirstName + " " + p.CreatedBy.LastName, string.Format("%{0}%", request.SearchQuery.Trim()))),
                        GetPoliciesRequestQueryType.Type => query.Where(p => (request.SearchQuery.Trim().ToLower() == "uploaded" && p.IsUploadedDocument) || (request.SearchQuery.Trim().ToLower() == "created" && !p.IsUploadedDocument)),
                        GetPoliciesRequestQueryType.AssignedTo => ApplyAssigneeTypeFilter(query, request.SearchQuery.Trim()),
                        GetPoliciesRequestQueryType.Status => query.Where(p => (request.SearchQuery.Trim().ToLower() == "published" && p.IsPublished) || (request.SearchQuery.Trim().ToLower() == "draft" && !p.IsPublished)),
                        GetPoliciesRequestQueryType.LinkedAssessment => query.Where(p => _context.Trainings.Any(t => (int)t.Category == 5 && t.Title == p.PolicyName &&
                                          (t.AssessmentId != null && (string.IsNullOrEmpty(request.SearchQuery.Trim()) || _context.Assessments.Any(a => a.Id == t.AssessmentId && (EF.Functions.Like(a.Title, $"%{request.SearchQuery.Trim()}%") || EF.Functions.Like(a.Description, $"%{request.SearchQuery.Trim()}%")))))
                        )),
                        _ => query,
                    };
                }

                #endregion

                // Ordering must come before paging so that each page is a stable slice, with the
                // newest policies first.
                var resultsPages = await query.OrderByDescending(q => q.CreatedAt)
                    .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page is reported as not found, including a page number past the last
                // page even when earlier pages hold results.
                if (!resultsPages.Items.Any())
                {
                    return ApiResult<PagedResult<PolicyResponse>>.ResponseNotFound("No policies found.");
                }

                #region [Variables]
                // Mapping happens only after paging, so only the current page's entities are
                // projected.
                var data = _mapper.Map<List<PolicyResponse>>(resultsPages.Items);
                var pageData = new PagedResult<PolicyResponse>(
                    data,
                    resultsPages.TotalCount,
                    resultsPages.PageNumber,
                    resultsPages.PageSize);
                #endregion

                #region [Set Policy Creation Date Formatted]
                // The time zone and the date and time formats come from the current token, so each
                // user sees creation dates in their own settings.
                var timeZone = _jwtToken.ExtractTimezone();
                var dateFormat = _jwtToken.ExtractDateFormat();
                var timeFormat = _jwtToken.ExtractTimeFormat();
                // This must run after mapping, because it writes the formatted dates onto the
                // response items, not onto the entities.
                SetPolicyCreatedAtFormatted(pageData.Items, timeZone, dateFormat, timeFormat);
                #endregion  

                await SetFilesPaths(pageData.Items);

                return ApiResult<PagedResult<PolicyResponse>>.ResponseSuccess(pageData);
            }
            catch (Exception ex)
            {
                // The full exception is logged here, while the caller receives only the innermost
                // available message.
                _logger.LogError(ex, "Error in PolicyService: {Message}", ex.Message);
                // The inner exception's message is preferred because database errors usually carry
                // their useful detail there.
                return ApiResult<PagedResult<PolicyResponse>>.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
