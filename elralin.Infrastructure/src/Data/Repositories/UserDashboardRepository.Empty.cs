using elralin.Domain.Repositories;

namespace elralin.Infrastructure.Data.Repositories;

public partial class UserDashboardRepository : IUserDashboardRepository
{
}
