using Microsoft.EntityFrameworkCore;
using elralin.Infrastructure.Data.Context;
using elralin.Shared.Abstractions;

namespace elralin.Infrastructure.Services;

/// <summary>
/// The organisation a user belongs to is keyed by its administrator: a user's ParentId, or the
/// user's own id when it has none (the administrator itself).
/// </summary>
public sealed class ExtractParentService(DatabaseContext context) : IExtractParentService, IAppService
{
    public async Task<Guid> GetParentIdAsync(Guid id)
    {
        var parentId = await context.Users.AsNoTracking()
            .Where(user => user.Id == id)
            .Select(user => user.ParentId)
            .FirstOrDefaultAsync();

        return parentId ?? id;
    }
}
