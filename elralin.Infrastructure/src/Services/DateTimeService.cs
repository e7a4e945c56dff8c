using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Services;

/// <summary>
/// The system clock, in UTC like the times the entities store.
/// </summary>
public sealed class DateTimeService : IDateTimeService, IAppService
{
    public DateTime Now => DateTime.UtcNow;
}
