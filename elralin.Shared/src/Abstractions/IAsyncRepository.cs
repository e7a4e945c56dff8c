/*
 * Repository contract for aggregate roots: add, update and remove calls are synchronous, while
 * lookup by Guid id is asynchronous with an optional read-only flag.
 */
namespace elralin.Shared.Abstractions;

public interface IAsyncRepository<TEntity> : IRepository, IDisposable where TEntity : IAggregateRoot
{
    void Add(TEntity entity);
    void AddRange(IEnumerable<TEntity> entities);
    void Update(TEntity entity);
    void UpdateRange(IEnumerable<TEntity> entities);
    void Remove(TEntity entity);
    void RemoveRange(IEnumerable<TEntity> entities);
    Task<TEntity> GetByIdAsync(Guid id, bool readOnly = false);
}
