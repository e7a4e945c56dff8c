using elralin.Shared.Responses;
using Microsoft.EntityFrameworkCore;

namespace elralin.Shared.Extensions;

/// <summary>
/// Pages a query in the database: the count of all its rows, then the rows of the page asked for
/// (pages count from 1; a page number below 1 reads the first page).
/// </summary>
public static class QueryableExtensions
{
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        pageNumber = Math.Max(pageNumber, 1);
        var totalCount = await query.CountAsync();
        var items = await query.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
        return new PagedResult<T>(items, totalCount, pageNumber, pageSize);
    }
}
