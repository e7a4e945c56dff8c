/*
 * Builds a dashboard summary for one parent organisation and pushes a refresh signal to connected
 * dashboard clients. GetDashboardDataAsync first resolves the user IDs of the parent's service
 * providers and returns early when there are none. Otherwise it runs a series of awaited queries
 * on the same context, one after another, and folds the counts and percentages into a single
 * DashboardKPI_Dto. NotifyDashboardUpdateAsync is independent of that read path and only
 * broadcasts an argument-less event over SignalR.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using elralin.Domain.Aggregates.ServiceProviderRiskAssessmentAggregate.Enums;
using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.SignalRHub;
using Microsoft.AspNetCore.SignalR; // for dashboard hub
using Microsoft.EntityFrameworkCore;

namespace elralin.Infrastructure.Data.Repositories;

public partial class DashboardRepository : IDashboardRepository
{
    /// <summary>
    /// Shared by every query in GetDashboardDataAsync; the queries are awaited one at a time
    /// because an EF Core context does not support concurrent operations.
    /// </summary>
    private readonly DatabaseContext _context;
    /// <summary>
    /// Used only by NotifyDashboardUpdateAsync.
    /// </summary>
    private readonly IHubContext<DashboardHub> _hub;

    /// <summary>
    /// Both dependencies are required, and a null for either throws ArgumentNullException before
    /// any query can run.
    /// </summary>
    public DashboardRepository(DatabaseContext context, IHubContext<DashboardHub> hub)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _hub = hub ?? throw new ArgumentNullException(nameof(hub));
    }

    /// <summary>
    /// Most metrics are scoped through userIds, the UserIds of providers whose ParentId matches.
    /// Some queries filter on ParentId directly, and the BAA policy and parent-organisation lists
    /// are not scoped at all.
    /// </summary>
    public async Task<DashboardKPI_Dto> GetDashboardDataAsync(Guid parentId)
    {
        // Get all user IDs for service providers with the given ParentId.
        var userIds = await _context.ServiceProviders
            .Where(x => x.ParentId == parentId)
            .Select(x => x.UserId)
            .ToListAsync();

        // With no providers for this parent, the method skips every later query and returns
        // CreateDefaultKpiDto's result.
        if (!userIds.Any())
        {
            return CreateDefaultKpiDto();
        }

        // Captured once so that the 30-day and 7-day windows on ServiceProviders below compare
        // against the same instant.
        var now = DateTime.UtcNow;

        // 1. SPs without any assessments in the past 30 days.
        var serviceProvidersWithAssessments = await _context.ServiceProviderRiskAssessments
            .Where(x => x.UpdatedDate >= DateTime.UtcNow.AddDays(-30))
            .Select(x => x.ServiceProviderId)
            .ToListAsync();

        // The assessed IDs are held in memory, and EF Core turns Contains into an IN list. A
        // provider counts when it belongs to this parent, was created within 30 days, and its
        // UserId is not among them. Example: 5 recent providers with 2 assessed gives 3.
        var spWithoutAssessment = await _context.ServiceProviders
            .Where(x => x.ParentId == parentId && x.CreatedDate >= now.AddDays(-30))
            .CountAsync(spId => !serviceProvidersWithAssessments.Contains(spId.UserId));

        // 2. SPs missing BAA.
        var businessAssociateServiceProviderIds = await _context.BusinessAssociates
            .Select(x => x.ServiceProviderId)
            .ToListAsync();

        // Any provider ID with at least one agreement row counts as having a completed BAA.
        var serviceProvidersWithCompletedBAA = await _context.BusinessAssociateAgreements
            .Select(x => x.ServiceProviderId)
            .ToListAsync();

        // Counts recent providers of this parent that appear as business associates but have no
        // agreement row. Providers that are not business associates are never counted here.
        var spWithoutBAA = await _context.ServiceProviders
            .Where(x => x.ParentId == parentId
                        && businessAssociateServiceProviderIds.Contains(x.UserId)
                        && x.CreatedDate >= now.AddDays(-30))
            .CountAsync(spId => !serviceProvidersWithCompletedBAA.Contains(spId.UserId));

        // 3. Assigned training compliance.
        var assignedTrainingUsers = await _context.AssignedTrainingUsers
            .Include(x => x.AssignedTraining)
            .Include(x => x.TrainingVideo)
                .ThenInclude(x => x.TrainingVideoCategoryLK)
            .Where(x => userIds.Contains(x.AssignedTo.UserId) && x.IsActive == true)
            .ToListAsync();

        // Loaded without an IsActive filter; the completed-and-active test is applied in memory in
        // the percentage below.
        var assignedTrainingLogs = await _context.AssignedTrainingLogs
            .Where(x => userIds.Contains(x.AssignedTo.UserId))
            .ToListAsync();

        // Completed active logs divided by active assigned users, times 100, rounded to two
        // places. For example, 6 logs over 8 users gives 75. With no assigned users the result is
        // 0, which avoids dividing by zero.
        double atComp = (assignedTrainingUsers.Count == 0)
            ? 0
            : Math.Round(
                Convert.ToDouble(assignedTrainingLogs.Count(x =>
                    x.ActionTypeLookup == AssignedTrainingLogTypeLookup.Completed && x.IsActive == true))
                / Convert.ToDouble(assignedTrainingUsers.Count(x => x.IsActive == true))
                * 100, 2);

        // 4. Risk assessment compliance.
        var spRa = await _context.ServiceProviderRiskAssessments
            .Where(x => userIds.Contains(x.ServiceProviderId))
            .ToListAsync();

        // Share of the organisation's risk assessments whose level is anything other than NoRisk.
        // For example, 4 of 5 gives 80, and no assessments gives 0.
        double spRiskAssessmentComp = (spRa.Count == 0)
            ? 0
            : Math.Round(
                Convert.ToDouble(spRa.Count(x => x.RiskLevelId != RiskLevelLookup.NoRisk))
                / Convert.ToDouble(spRa.Count)
                * 100, 2);

        // 5. BAA compliance (priority version).
        var priorityBAA = await _context.Policies
            .Where(x => x.SOPTitleLk == SOPTitleLookup.BAA)
            .FirstOrDefaultAsync();

        // Filtered by ServiceProviderId against userIds, so only this parent's providers feed the
        // BAA percentage below.
        var spBAA = await _context.BusinessAssociates
            .Where(x => userIds.Contains(x.ServiceProviderId))
            .ToListAsync();

        // Percentage of the organisation's business associates whose UpdatedVersion equals the
        // Version of the first BAA policy row, rounded to two places, so 3 matching out of 8 gives
        // 37.5. With no BAA policy row, no associate counts as matching.
        double spBaaComp = (spBAA.Count == 0)
            ? 0
            : Math.Round(
                Convert.ToDouble(spBAA.Count(x => priorityBAA != null && x.UpdatedVersion == priorityBAA.Version))
                / Convert.ToDouble(spBAA.Count)
                * 100, 2);

        // 6. SPNotificationResponseCount.
        var spNotificationLogs = await _context.SPNotificationResponses
            .Where(x => userIds.Contains(x.ServiceProviderId))
            .CountAsync();

        // 7. SPBuildAccreditationStepStatusCount.
        var spBuildAccreditationStepStatus = await _context.SPBuildAccreditationStepStatuses
            .Where(x => userIds.Contains(x.ServiceProviderId) && x.IsActive == true)
            .CountAsync();

        // 8. Helper computed stats.
        var spExportsComp = await GetAssignedTrainingUserComplianceByCategoryAsync(userIds);
        // Both helper calls receive the same userIds list that scopes the training queries above.
        var indCountsCategoryWise = await GetAssignedTrainingUserCountByCategoryAsync(userIds);

        // 9. Type-3 stats.
        var outstandingAccreditionPayment = await _context.ServiceProviders
            .Where(x => x.ParentId == parentId && x.IsActive == true
                                               && x.PaymentStatusId == PaymentStatusLookup.PendingVerification)
            .CountAsync();

        // Active providers older than 7 days whose payment is not Confirmed. For example, one
        // created 10 days ago and still PendingVerification is counted, while a Confirmed one
        // never is.
        var spPendingConfigure = await _context.ServiceProviders
            .Where(x => userIds.Contains(x.UserId) && x.IsActive == true
                        && x.PaymentStatusId != PaymentStatusLookup.Confirmed
                        && x.CreatedDate <= now.AddDays(-7))
            .CountAsync();

        // 10. Pending/expired registration stats.
        var pendingRegistrationUsers = await _context.ServiceProviders
            .Include(x => x.User).ThenInclude(x => x.Roles)
            .Include(x => x.User).ThenInclude(x => x.UserProfile)
            .Include(s => s.User).ThenInclude(x => x.SuspendedUser)
            .Include(c => c.User).ThenInclude(x => x.NewUserInvitationToken)
            .Where(x => x.ParentId == parentId)
            .ToListAsync();

        // Counts providers of this parent whose user was created at least 7 days ago and is still
        // Registered, as the expired count below reads it.
        var pendingRegistration = pendingRegistrationUsers.Count(x =>
            x.User.CreatedDate <= DateTime.UtcNow.AddDays(-7) &&
            x.User.UserStatusLookup == UserStatusLookup.Registered);

        // Runs in memory on the loaded providers, so the null check on NewUserInvitationToken must
        // come before its UpdatedDate is read. A Registered user whose token was last updated 8
        // days ago is counted.
        var expiredRegistration = pendingRegistrationUsers.Count(x =>
            x.User.NewUserInvitationToken != null &&
            x.User.NewUserInvitationToken.UpdatedDate <= DateTime.UtcNow.AddDays(-7) &&
            x.User.NewUserInvitationToken.UpdatedDate != null &&
            x.User.UserStatusLookup == UserStatusLookup.Registered);

        // 11. ServiceProviderViewBy dropdown data.
        var serviceProviderViewBy = await _context.ServiceProviders
            .Include(x => x.User).ThenInclude(y => y.UserProfile)
            .Include(x => x.User).ThenInclude(y => y.Roles)
            .Where(x => x.ParentId == parentId)
            .Select(x => new ServiceProviderDropDownDataViewBy
            {
                UserId = x.UserId,
                CompanyName = x.User.UserProfile.CompanyName,
                ContactPerson = x.User.UserProfile.ContactPerson,
                GovtIssuedNumber = x.User.UserProfile.GovtIssuedNumber,
                VerificationMethodLk = x.User.UserProfile.VerificationMethodLk
            })
            .ToListAsync();

        // Lists every parent organisation rather than only the one for parentId.
        var serviceProviderEditBy = await _context.ParentOrganizations
            .Select(x => new ServiceProviderDropDownDataEditBy
            {
                UserId = x.UserId,
                OrganizationName = x.OrganizationName
            })
            .ToListAsync();

        // 12. Build final DTO.
        var dto = new DashboardKPI_Dto
        {
            ServiceProviderWithoutAssesment = spWithoutAssessment,
            ServiceProviderWithoutBAA = spWithoutBAA,
            AllTrainingCompliance = atComp,
            ServiceProviderRiskAssessmentCompliance = spRiskAssessmentComp,
            ServiceProviderBAAAssesmentCompliance = spBaaComp,
            SPNotificationResponseCount = spNotificationLogs,
            SPBuildAccreditationStepStatusCount = spBuildAccreditationStepStatus,
            ServiceProviderExports = spExportsComp,
            AssignedtrainingCountByCategory = indCountsCategoryWise,
            OutstandingAccreditationPaymentToProcess = outstandingAccreditionPayment,
            PendingConfigureServiceProviders = spPendingConfigure,
            PendingRegistrations = pendingRegistration,
            OutstandingRegistrations = expiredRegistration,
            ServiceProviderDropDownDataViewBies = serviceProviderViewBy,
            ServiceProviderDropDownDataEditBies = serviceProviderEditBy
        };

        // Each field is filled from a value computed above. When providers exist, no field is left
        // at its default.
        return dto;
    }

    /// <summary>
    /// Broadcasts the "dashboard updated" event to the dashboard group.
    /// </summary>
    public async Task NotifyDashboardUpdateAsync()
    {
        // The group name and event name must match what clients join and listen for. The event
        // carries no arguments.
        await _hub.Clients.Group("DashboardGroup").SendAsync("DashboardUpdated");
    }

    /// <summary>
    /// Empty, so the injected context and hub are left to whoever supplied them.
    /// </summary>
    void IDisposable.Dispose()
    {
    }
}
