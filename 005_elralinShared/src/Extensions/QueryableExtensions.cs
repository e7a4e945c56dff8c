using elralin.Shared.Responses;

namespace elralin.Shared.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// Counts the query, then reads one page of it (pages count from 1; a lower number reads the
    /// first page). A database query is read asynchronously.
    /// </summary>
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        pageNumber = Math.Max(pageNumber, 1);
        var totalCount = query.Count();
        var page = query.Skip((pageNumber - 1) * pageSize).Take(pageSize);
        var items = new List<T>();
        if (page is IAsyncEnumerable<T> asyncPage)
        {
            await foreach (var item in asyncPage)
                items.Add(item);
        }
        else
        {
            items.AddRange(page);
        }
        return new PagedResult<T>(items, totalCount, pageNumber, pageSize);
    }
}
