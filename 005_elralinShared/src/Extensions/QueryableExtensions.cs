using Microsoft.EntityFrameworkCore;
using elralin.Shared.Responses;

namespace elralin.Shared.Extensions;

/// <summary>
/// Paging of database queries.
/// </summary>
public static class QueryableExtensions
{
    /// <summary>
    /// Counts the query, then reads the asked page (pages start at 1; a page number below 1 reads
    /// the first page).
    /// </summary>
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        pageNumber = Math.Max(pageNumber, 1);
        var totalCount = await query.CountAsync();
        var items = await query.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();

        return new PagedResult<T>(items, totalCount, pageNumber, pageSize);
    }
}
