/*
 * Returns one page of non-deleted service providers owned by the logged-in user's parent account,
 * newest first, optionally narrowed by a search term whose meaning depends on the query type.
 * After paging, each mapped row is enriched with a risk-assessment recommendation, an agreement
 * status and the latest vendor assessment status, each found by its own database query per
 * provider. Any exception is logged and turned into a server-error result instead of propagating
 * to the caller.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using elralin.Application.Interfaces;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using Microsoft.Extensions.Logging;
using elralin.Shared.Responses;
using System.Linq;

namespace elralin.Application.Services
{
    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        public async Task<ApiResult<PagedResult<ServiceProviderListResponse>>> GetAllAsync(GetServiceProviderRequest request)
        {
            try
            {
                // Get the currently logged-in user
                var userInfo = _currentUser.GetCurrentUser();
                // The session's user id is checked against the Users table, so a removed account
                // gets an unauthorized result before any provider data is read.
                var user = await _context.Users
                    .Where(query => query.Id == userInfo.Id)
                    .FirstOrDefaultAsync();
                if (user == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                // Identify the parent ID of the logged-in user using GetParentIdAsync
                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // Filter service providers by the UserId matching the parentId
                var query = _context.ServiceProviders
                    .Where(q => q.UserId == parentId && q.IsDeleted == false);

                // Apply filtering based on the QueryType
                if (!string.IsNullOrEmpty(request.SearchQuery) && request.QueryType != GetServiceProviderRequestQueryType.All)
                {
                    // Filtering only runs when a search term is present and the type is not All,
                    // and an unmatched type leaves the query unchanged. The term is trimmed first,
                    // so "  Acme " becomes the pattern "%Acme%".
                    query = request.QueryType switch
                    {
                        GetServiceProviderRequestQueryType.Provider =>
                            query.Where(sp => EF.Functions.Like(sp.Name, string.Format("%{0}%", request.SearchQuery.Trim()))),

                        GetServiceProviderRequestQueryType.Type =>
                            query.ApplyEnumFilter(request.SearchQuery.Trim(), sp => sp.Type, typeof(elralin.Shared.Enums.ServiceProviderTypeEnum)),

                        GetServiceProviderRequestQueryType.Agreements =>
                            ApplyAgreementTypeFilter(query, request.SearchQuery.Trim()),

                        GetServiceProviderRequestQueryType.RiskAssessment =>
                            ApplyRiskAssessmentFilter(query, request.SearchQuery.Trim()),

                        GetServiceProviderRequestQueryType.RiskLevel =>
                            query.ApplyEnumFilter(request.SearchQuery.Trim(), sp => sp.RiskLevel, typeof(elralin.Shared.Enums.ServiceProviderRiskLevelEnum)),

                        _ => query
                    };
                }

                // Paginate the filtered query and order by CreatedAt
                var paginatedResult = await query
                    .OrderByDescending(q => q.CreatedAt)
                    .ToPagedResultAsync(request.PageNumber, request.PageSize);

                // An empty page, including a page number past the last one, returns not-found
                // rather than a successful empty list.
                if (paginatedResult.Items.Count == 0)
                {
                    return ApiResult.ResponseNotFound("No service provider found on the server!");
                }

                var items = _mapper.Map<List<ServiceProviderListResponse>>(paginatedResult.Items);

                // Entities are keyed by Id so each mapped response can be matched back to its
                // entity's RiskLevel through item.Id.
                var providerMap = paginatedResult.Items.ToDictionary(sp => sp.Id);

                // Fetch related Agreements and RiskAssessments for each service provider
                foreach (var item in items)
                {
                    // Set RiskAssessment based on RiskLevel
                    var serviceProvider = providerMap[item.Id];
                    // Only High yields "Recommended"; Medium, Low and any other value all show
                    // "-".
                    item.RiskAssessment = serviceProvider.RiskLevel switch
                    {
                        elralin.Shared.Enums.ServiceProviderRiskLevelEnum.High => "Recommended",
                        elralin.Shared.Enums.ServiceProviderRiskLevelEnum.Medium or
                        elralin.Shared.Enums.ServiceProviderRiskLevelEnum.Low => "-",
                        _ => "-"
                    };

                    // Agreements are only checked for High risk: a High provider with at least one
                    // non-deleted agreement shows "On File", otherwise "Required - Missing", and
                    // every other level is "Not Required".
                    if (serviceProvider.RiskLevel == elralin.Shared.Enums.ServiceProviderRiskLevelEnum.High)
                    {
                        // This query runs once per high-risk row, so a page of 20 high-risk
                        // providers adds 20 round trips on top of the 20 assessment lookups below.
                        var agreement = await _context.Agreements
                            .AnyAsync(a => a.ServiceProviderId == item.Id && !a.IsDeleted);

                        item.AgreementStatus = agreement ? "On File" : "Required - Missing";
                    }
                    else
                    {
                        item.AgreementStatus = "Not Required";
                    }

                    // Fetch the most recent vendor risk assessment
                    var riskAssessment = await _context.ComplianceAssessmentInstances
                        .Where(a => a.ServiceProviderId == item.Id && a.AssessmentType == ComplianceAssessmentType.Vendor && !a.IsDeleted)
                        .OrderByDescending(a => a.CreatedAt)
                        .FirstOrDefaultAsync();

                    // Only the newest non-deleted vendor assessment counts. If none exists, or the
                    // newest has no VendorStatus, the row shows "Not Started" even when older
                    // assessments had a status.
                    if (riskAssessment != null && riskAssessment.VendorStatus != null)
                    {
                        // Any status value not listed here also maps to "Not Started".
                        item.RiskAssessmentStatus = riskAssessment.VendorStatus switch
                        {
                            VendorRiskAssessmentStatus.Completed => "Completed",
                            VendorRiskAssessmentStatus.Uploaded => "Uploaded",
                            VendorRiskAssessmentStatus.Sent => "Sent",
                            VendorRiskAssessmentStatus.Viewed => "Viewed",
                            _ => "Not Started"
                        };
                    }
                    else
                    {
                        item.RiskAssessmentStatus = "Not Started";
                    }
                }

                // The paging totals come from the filtered entity query, so TotalCount covers
                // every matching provider, not just the rows on this page.
                return ApiResult.ResponseSuccess(new PagedResult<ServiceProviderListResponse>
                (
                    items,
                    paginatedResult.TotalCount,
                    paginatedResult.PageNumber,
                    paginatedResult.PageSize
                ));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // The inner exception's message is preferred when there is one, so errors wrapped
                // by EF Core return their underlying text to the caller.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }
    }
}
