/*
 * Provides the shared EF Core repository for aggregate roots: the write methods only stage changes
 * in the context's change tracker, and nothing reaches the database until the context saves.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Data.Repositories.Common;

public abstract class EfRepository<TEntity>(DatabaseContext context) : RepositoryBase<TEntity>(context), IAsyncRepository<TEntity>
     where TEntity : BaseEntity, IAggregateRoot
{
    public void Add(TEntity entity) => DbSet.Add(entity);

    public void AddRange(IEnumerable<TEntity> entities) => DbSet.AddRange(entities);

    public void Update(TEntity entity) => DbSet.Update(entity);

    public void UpdateRange(IEnumerable<TEntity> entities) => DbSet.UpdateRange(entities);

    public void Remove(TEntity entity) => DbSet.Remove(entity);

    public void RemoveRange(IEnumerable<TEntity> entities) => DbSet.RemoveRange(entities);

    /// <summary>
    /// Read-only lookups always query and skip tracking; otherwise FindAsync first returns any
    /// instance this context already tracks, saving a round trip.
    /// </summary>
    public virtual async Task<TEntity?> GetByIdAsync(Guid id, bool readOnly = false)
    {
        TEntity? entity = readOnly
                            ? await DbSet.AsNoTracking().FirstOrDefaultAsync(e => e.Id == id)
                            : await DbSet.FindAsync(id);

        return entity;
    }
}
