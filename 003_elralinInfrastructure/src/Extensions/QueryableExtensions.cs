using Microsoft.EntityFrameworkCore;
using elralin.Shared.Responses;

namespace elralin.Shared.Extensions;

/// <summary>
/// Pages a query: counts all rows, then reads the rows of the page asked for (from 1).
/// </summary>
public static class QueryableExtensions
{
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        pageNumber = Math.Max(pageNumber, 1);
        var totalCount = await query.CountAsync();
        var items = pageSize > 0
            ? await query.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync()
            : await query.ToListAsync();
        return new PagedResult<T>(items, totalCount, pageNumber, pageSize);
    }
}
