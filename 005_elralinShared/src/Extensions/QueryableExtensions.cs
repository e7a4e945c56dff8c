using elralin.Shared.Responses;

namespace elralin.Shared.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// One page of the query (pages count from 1) with the total count of the whole query.
    /// </summary>
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        var totalCount = query.Count();
        var page = query.Skip(Math.Max(pageNumber - 1, 0) * pageSize).Take(pageSize);

        var items = new List<T>();
        if (page is IAsyncEnumerable<T> asyncPage)
            await foreach (var item in asyncPage)
                items.Add(item);
        else
            items.AddRange(page);

        return new PagedResult<T>(items, totalCount, pageNumber, pageSize);
    }
}
