using ServiceProvider = elralin.Domain.Entities.ServiceProviderAggregate.ServiceProvider;
using elralin.Application.Requests;
using elralin.Application.Responses;
using elralin.Domain.Entities.ComplianceManagement.ComplianceAssessment;
using elralin.Domain.Entities.ServiceProviderAggregate;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Security.CurrentUserExtract;
using elralin.Shared.Abstractions;
using elralin.Shared.Enums;
using elralin.Shared.Enums.ComplianceManagement;
using elralin.Shared.Extensions;
using elralin.Shared.Result;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;


namespace elralin.Application.Services
{

    public partial class AdminServiceProviderService : IAdminServiceProviderService, IAppService
    {
        public async Task<ApiResult> DeleteServiceProviderAgreementAsync(Guid serviceProviderId, Guid agreementId)
        {
            try
            {
                //current user
                var userInfo = _currentUser.GetCurrentUser();

                //check is user authentic
                var isUser = await _context.Users.Where(query => query.Id == userInfo.Id).FirstOrDefaultAsync();
                if (isUser == null)
                {
                    return ApiResult.ResponseUnauthorized("There is no active user session found. Please log in to continue.");
                }

                var parentId = await _extractParent.GetParentIdAsync(userInfo.Id);

                // The provider is checked first so a wrong provider ID returns its own not-found
                // message before the agreement lookup.
                var isSp = await _context.ServiceProviders.Where(q => q.Id == serviceProviderId).FirstOrDefaultAsync();
                if (isSp == null)
                {
                    return ApiResult.ResponseNotFound("No service provider found with the provided ID.");
                }

                //check is agreement exists
                var isAgreement = await _context.Agreements
                    .Where(q => q.ServiceProviderId == serviceProviderId && q.Id == agreementId && q.UserId == parentId)
                    .FirstOrDefaultAsync();
                if (isAgreement == null)
                {
                    return ApiResult.ResponseNotFound("No such agreement found for this service provider.");
                }

                //remove the agreement
                _context.Agreements.Remove(isAgreement);
                // The dashboard is notified only after the save succeeds. If the notification
                // throws, the agreement stays deleted but the caller still gets a server error.
                await _context.SaveChangesAsync();

                //return the success response once I have completed the agreement deletion.
                await _complianceDashboardRepository.NotifyComplianceDashboardUpdateAsync();
                var message = "You have successfully deleted the agreement.";
                return ApiResult.ResponseSuccess(message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in AdminServiceProviderService: {Message}", ex.Message);
                // Returns the inner exception's message when there is one, because EF Core wraps
                // database errors in DbUpdateException.
                return ApiResult.ResponseServerError(ex.InnerException?.Message ?? ex.Message);
            }
        }

        // Allow filtering by agreement type
        private IQueryable<ServiceProvider> ApplyAgreementTypeFilter(IQueryable<ServiceProvider> query, string search)
        {
            // Match agreement type enum display names
            var upperSearch = search.ToUpperInvariant();
            var matchingAgreementTypes = Enum.GetValues(typeof(AgreementTypeEnum))
                .Cast<AgreementTypeEnum>()
                .Where(e =>
                {
                    var displayAttr = typeof(AgreementTypeEnum).GetMember(e.ToString())
                        .FirstOrDefault()?
                        .GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false)
                        .FirstOrDefault() as System.ComponentModel.DataAnnotations.DisplayAttribute;
                    // Falls back to the enum member name when no Display attribute is set. An
                    // empty search is contained in every name, so it matches every type.
                    var displayName = displayAttr?.Name ?? e.ToString();
                    return displayName.ToUpperInvariant().Contains(upperSearch);
                })
                .ToList();

            // An empty match list turns into an always-false predicate, not an unfiltered query,
            // so a search that names no agreement type returns nothing. Providers with a null
            // AgreementType are never matched.
            if (matchingAgreementTypes.Any())
            {
                // Filter by agreement type
                query = query.Where(sp => 
                    sp.AgreementType.HasValue && 
                    matchingAgreementTypes.Contains(sp.AgreementType.Value));
            }
            else
            {
                // No matching agreement types, return no results
                query = query.Where(sp => false);
            }
            return query;
        }

        // Allow filtering by risk assessment status
        private IQueryable<ServiceProvider> ApplyRiskAssessmentFilter(IQueryable<ServiceProvider> query, string search)
        {
            var upperSearch = search.ToUpperInvariant();
            var statusList = new List<VendorRiskAssessmentStatus>();
            
            // Check each enum value and match by display name
            foreach (VendorRiskAssessmentStatus status in Enum.GetValues(typeof(VendorRiskAssessmentStatus)))
            {
                var displayName = status.GetDisplayName();
                // Match if display name contains the search term or the search term contains it
                if (displayName.ToUpperInvariant().Contains(upperSearch) || 
                    upperSearch.Contains(displayName.ToUpperInvariant()))
                {
                    statusList.Add(status);
                }
            }

            // Also check for "Not Started" - service providers without any risk assessment
            var includeNotStarted = "NOT STARTED".Contains(upperSearch) || 
                                  upperSearch.Contains("NOT") || 
                                  upperSearch.Contains("STARTED");

            // With no status and no not-started match, an empty result is returned, not the
            // unfiltered query.
            if (!statusList.Any() && !includeNotStarted)
            {
                // No matching statuses or "Not Started", return empty result
                return query.Where(sp => false);
            }

            // Filter: Show service providers that have assessment instances with matching statuses
            // OR show service providers without any assessment instances if "Not Started" is matched
            var hasMatchingStatuses = statusList.Any();
            // hasMatchingStatuses and includeNotStarted are fixed before the query is built, so EF
            // Core can turn each branch into a constant and a subquery. A provider whose only
            // self-assessments are deleted counts as not started.
            query = query.Where(sp =>
                // Service providers with matching statuses
                (hasMatchingStatuses && _context.ComplianceAssessmentInstances.Any(a =>
                    a.ServiceProviderId == sp.Id &&
                    a.AssessmentType == ComplianceAssessmentType.Vendor &&
                    !a.IsDeleted &&
                    a.VendorStatus.HasValue &&
                    statusList.Contains(a.VendorStatus.Value))) ||
                // OR service providers without any assessment instances (for "Not Started")
                (includeNotStarted && !_context.ComplianceAssessmentInstances.Any(a =>
                    a.ServiceProviderId == sp.Id &&
                    a.AssessmentType == ComplianceAssessmentType.Vendor &&
                    !a.IsDeleted))
            );

            return query;
        }
    }
}
