/*
 * Builds dashboard totals of users by progress: it counts rows in the context's Users and Attempts
 * sets, awaiting each count in turn, and packs the four results into a DTO.
 */
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Dtos;
using elralin.Domain.Entities.UserAggregate;
using elralin.Domain.Repositories;
using elralin.Infrastructure.Data;

namespace elralin.Infrastructure.Data.Repositories
{
    public partial class DashboardRepository
        : GenericRepository<User>,
          IDashboardRepository
    {
        public DashboardRepository(ComplyKBContext context) : base(context)
        {
        }

        /// <summary>
        /// The counts run one after another because an EF Core context does not allow overlapping
        /// async operations.
        /// </summary>
        public async Task<DashboardKPI_Dto> GetDashboardDataAsync()
        {
            // If any attempt exists, the not-started count below is the number of users with no
            // attempt linked to them.
            var totalUsers = await context.Users.CountAsync();

            // Through Attempts -> User relationship
            var usersNotStarted = await context.Attempts
                                               .Select(a => a.User)
                                               .Distinct()
                                               .CountAsync() == 0
                                      ? totalUsers              // no attempts -> nobody has started
                                      : await context.Users.CountAsync(u =>
                                            !context.Attempts.Any(a => a.User.Id == u.Id));

            // A user with at least one attempt that has no EndTime counts here. A user with both
            // an open and an ended attempt counts here and in Finished, so the four totals need
            // not add up to Total.
            var usersNotFinished = await context.Attempts
                                                .Where(a => a.EndTime == null)
                                                .Select(a => a.User)
                                                .Distinct()
                                                .CountAsync();

            // A user with any attempt that has an EndTime counts here.
            var usersFinished = await context.Attempts
                                             .Where(a => a.EndTime != null)
                                             .Select(a => a.User)
                                             .Distinct()
                                             .CountAsync();

            return new DashboardKPI_Dto
            {
                Total = totalUsers,
                NotStarted = usersNotStarted,
                NotFinished = usersNotFinished,
                Finished = usersFinished
            };
        }
    }
}
