/*
 * Commits pending work asynchronously with optional cancellation, yielding an int result.
 */
namespace elralin.Shared.Abstractions;

public interface IUnitOfWork : IDisposable
{
    Task<int> CommitAsync(CancellationToken cancellationToken = default);
}
