using Microsoft.EntityFrameworkCore;
using elralin.Domain.Entities;
using elralin.Infrastructure.Data.Context;

namespace elralin.Infrastructure.Data.Repositories.Common;

/// <summary>
/// Gives a repository the context and the set of its entity.
/// </summary>
public abstract class RepositoryBase<TEntity>(DatabaseContext context) : IDisposable where TEntity : BaseEntity
{
    protected DatabaseContext Context { get; } = context;
    protected DbSet<TEntity> DbSet { get; } = context.Set<TEntity>();

    public void Dispose()
    {
        Context.Dispose();
        GC.SuppressFinalize(this);
    }
}
