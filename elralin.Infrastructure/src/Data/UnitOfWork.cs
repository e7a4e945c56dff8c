using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Data;

/// <summary>
/// Saves what the repositories staged on the shared context.
/// </summary>
public sealed class UnitOfWork(DatabaseContext context) : IUnitOfWork, IAppService
{
    public Task<int> CommitAsync(CancellationToken cancellationToken = default) => context.SaveChangesAsync(cancellationToken);

    public void Dispose() => context.Dispose();
}
