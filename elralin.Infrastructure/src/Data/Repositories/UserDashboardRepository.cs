/*
 * Assembles a dashboard summary object for a user and sends a SignalR signal to a dashboard group.
 * GetDashboardDataAsync first loads the user and resolves the business id the figures belong to:
 * an employee's parent, or otherwise the user's own id. It then fills the DTO from a chain of
 * awaited EF Core queries and helper calls, most of them scoped to that id. Several counts are
 * worked out in memory by comparing lists of service provider ids. All queries share one injected
 * DatabaseContext, and NotifyDashboardUpdateAsync uses the injected hub context.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Common;
using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data.Context;
using elralin.Infrastructure.Data.Repositories.TempModels;
using elralin.Infrastructure.SignalRHub;
using elralin.Shared.Constants;
using Microsoft.AspNetCore.SignalR;

namespace elralin.Infrastructure.Data.Repositories
{
    public partial class UserDashboardRepository : IUserDashboardRepository
    {
        /// <summary>
        /// Shared by every query in this class; a single context cannot run overlapping operations,
        /// so each query is awaited before the next starts.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IHubContext<UserDashboardHub> _hub;

        /// <summary>
        /// Both dependencies come from the caller, typically dependency injection, and are stored
        /// unchanged.
        /// </summary>
        public UserDashboardRepository(DatabaseContext databaseContext, IHubContext<UserDashboardHub> hub)
        {
            _context = databaseContext;
            _hub = hub;
        }

        public async Task<User> CheckCurrentUser(Guid userId)
        {
            // Yields null when no user has this id, since FirstOrDefaultAsync returns the default
            // for no match.
            var currentUser = await _context.Users.FirstOrDefaultAsync(u => u.Id == userId);
            return currentUser;
        }

        public async Task<DashboardKPI_Dto> GetDashboardDataAsync(Guid userId)
        {
            // Starts as the caller's own id and is replaced below only for employees who have a
            // parent.
            var parentId = userId;            // this is the business id because he has no parent

            // If the current user is an employee then we need to fetch their employer’s ID.
            var dashboardResponse = new DashboardKPI_Dto { };

            var user = await CheckCurrentUser(userId);
            // Both conditions must hold, so an admin with a ParentId keeps their own id. For
            // example, an Employee whose ParentId is B gets figures for B.
            if (user.ParentId.HasValue && user.Role.Name == "Employee")
            {
                parentId = user.ParentId.Value;
            }

            var now = DateTime.UtcNow;

            // The result is materialized into a list so it can be reused below, both inside
            // queries and for in-memory Contains checks.
            var serviceProvidersWithAssessments = await _context.Assessments
                 .AsNoTracking() // Read-only query
                 .Where(a => a.EmployerId == parentId)
                 .Select(a => a.ServiceProviderId)
                 .Distinct()
                 .ToListAsync();

            dashboardResponse.AssessmentsNotStarted = await _context.UserDetails
            .AsNoTracking() // Improves performance for read-only operations
            .Include(ud => ud.User)          // Include user navigation property
            .Include(ud => ud.ServiceProvider) // Include service provider navigation property
            .Where(ud => ud.User.ParentId == parentId
                      && serviceProvidersWithAssessments.Contains(ud.ServiceProviderId))
                 .CountAsync();

            var thirtyDaysAgo = now.AddDays(-30);

            #region US 101: Set up the dashboard (new tab for user without Admin privilege)

            // The helper calls below run one after another, each awaited before the next, so they
            // never overlap on the shared context.
            var complianceResults = await GetEmployeeComplianceCountsAsync();

            dashboardResponse.TotalCompliant = complianceResults.CompliantUsers;

            dashboardResponse.TotalReview = complianceResults.IncompleteTasks;

            dashboardResponse.TotalNonCompliant = complianceResults.IncompleteAfterDueDate;

            dashboardResponse.TotalTrainings = await GetTotalTrainingCountAsync(parentId);

            #endregion

            #region Preset Count of Employees' Compliance via business own personel's trainings

            dashboardResponse.CountTrainingCompliant = await GetClampedPersonnelTrainingComplianceCountAsync();
            dashboardResponse.CountTrainingNonCompliant = await GetTotalPersonnelTrainingNonComplianceCountAsync();
            dashboardResponse.CountTrainingNotAccessedMandatory = await GetCountOfUsersTrainingsNotAccessedMandatoryAsync();

            #endregion

            #region Adding countings for the Dashboard.

            dashboardResponse.Compliance = await GetUsersTrainingsChampCompliantAsync(); //  CHAMP (Compliance Requirement):
            dashboardResponse.In360 = await GetUsersTrainingsMandatoryAsync(); //  MANDATORY (HC360):

            dashboardResponse.Purchased = await GetUsersPurchasedCourseAsync(); // purchased
            dashboardResponse.NotPurchased = await GetUsersNotPurchasedCourseAsync();
            dashboardResponse.InPersonnel = await GetUsersOwnTrainingAsync();
            dashboardResponse.Completed = await GetUsersTrainingCompletedAsync();
            dashboardResponse.Incomplete = await GetUsersTrainingIncompleteAsync();
            dashboardResponse.FailedAssessments = await GetUsersTrainingFailedAssessmentsAsync();
            dashboardResponse.ExpiredCertificates = await GetExpiredTrainingsAsync();
            dashboardResponse.AssessmentsCompleted = await GetEmployeeAssessmentCompletedCountAsync();

            #endregion

            #region New dashboard changes for Service Provider Assessments

            // This id list drives the provider list, the provider total and the two "not started"
            // and "not sent" counts further down.
            var serviceProviderIds = await GetServiceProviderUserProviderServiceIdsAsync(parentId);

            dashboardResponse.ServiceProvidersList = await GetServiceProvidersOfUserAsync(serviceProviderIds);

            dashboardResponse.TotalServiceProviders = await GetServiceProvidersTotalCountAsync(serviceProviderIds);


            // add services to the list 
            foreach (var sp in dashboardResponse.ServiceProvidersList)
            {
                // Runs one query per listed provider, keeping only services of that provider
                // assigned to the business id and projecting each one's name and status.
                var serviceList = await _context.UserProviderServices
                .AsNoTracking() // Read-only query for performance
                .Include(u => u.ProviderService)
                .Where(u => sp.ServiceProviderId == u.ServiceProviderId && u.AssignedToUserId == parentId)
                .Select(u => new Service_Contacts_Dto
                {
                    FullName = u.ProviderService.Name,
                    Status = u.Status
                })
                .ToListAsync();
                // Mutates the item already held in ServiceProvidersList, so the returned DTO
                // carries the services nested under each provider.
                sp.Services = serviceList;
            }


            #endregion

            #region Assessment Expired Count & // Service Provider Assessments == Not Started

            // How many assessments are expired
            dashboardResponse.TotalAssessmentExpiredCount = await _context.Assessments
                .AsNoTracking() // Enable read-only mode for better performance
                .CountAsync(a => a.EmployerId == parentId && a.Expired == true); // Fetch assessments by user and filter by expired status and parent BA Id

            // How many service providers haven’t assessments


            dashboardResponse.AssessmentsNotStarted = serviceProviderIds.Count(spId => !serviceProvidersWithAssessments.Contains(spId));

            

            #endregion



            #region New dashboard changes for Service Provider BAA

            // Collects each provider, once only, that has at least one completed agreement for the
            // business id.
            var serviceProvidersWithCompletedBAA = await _context.UserBaas
                    .AsNoTracking() // Read-only query
                    .Where(uba => uba.UserId == parentId && uba.BaaStatus == BusinessAssociateAgreementStatusOptions.Completed)
                    .Select(uba => uba.ServiceProviderId)
                    .Distinct()
                    .ToListAsync();

            // BAA not SENT = Service Provider -> BusinessAgreementAssociates with Assessment 

            dashboardResponse.TotalBusinessAssociatesDocumentsNotSent = serviceProviderIds.Count(spId => !serviceProvidersWithCompletedBAA.Contains(spId));

            #endregion

            #region Business Associate Agreements - Expired Count

            // Define DateTimeOffset.UtcNow for filtering
            var utcNow = DateTime.UtcNow;

            // Find out how many durations are expired
            var businessAssociateServiceProviderIds = await _context.UserBaas
                .AsNoTracking() // Enable read-only mode for better performance
                .Where(uba => uba.UserId == parentId && uba.BaaStatus == BusinessAssociateAgreementStatusOptions.Completed && uba.ExpiryDate < utcNow)
                .Select(uba => uba.ServiceProviderId)
                .Distinct()
                .ToListAsync();

            // The list is distinct, so a provider with two expired completed agreements adds one.
            // Agreements not in Completed status are never counted here, whatever their expiry
            // date.
            dashboardResponse.TotalBusinessAssociatesExpiredCount = businessAssociateServiceProviderIds.Count;

            #endregion

            return dashboardResponse;
        }
        /// <summary>
        /// Sends "UserDashboardUpdated" with no payload. Only connections added to
        /// "UserDashboardGroup" receive it, and the method does not refresh any data itself.
        /// </summary>
        public async Task NotifyDashboardUpdateAsync()
        {
            await _hub.Clients.Group("UserDashboardGroup").SendAsync("UserDashboardUpdated");
        }
    }
}
