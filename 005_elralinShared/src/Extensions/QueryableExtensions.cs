using System.Linq.Expressions;
using elralin.Shared.Responses;

namespace elralin.Shared.Extensions;

/// <summary>
/// Paging and enum search over a query; the query stays with its provider.
/// </summary>
public static class QueryableExtensions
{
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        pageNumber = pageNumber < 1 ? 1 : pageNumber;
        pageSize = pageSize < 1 ? 10 : pageSize;
        var totalCount = query.Count();
        var page = query.Skip((pageNumber - 1) * pageSize).Take(pageSize);
        var items = new List<T>();
        if (page is IAsyncEnumerable<T> asyncPage)
        {
            await foreach (var item in asyncPage) items.Add(item);
        }
        else
        {
            items.AddRange(page);
        }
        return new PagedResult<T>(items, totalCount, pageNumber, pageSize);
    }

    /// <summary>
    /// Keeps the rows whose enum value has a name or display name containing the search text.
    /// </summary>
    public static IQueryable<TEntity> ApplyEnumFilter<TEntity, TEnum>(this IQueryable<TEntity> query, string searchQuery,
        Expression<Func<TEntity, TEnum>> selector, Type enumType)
    {
        var matches = Enum.GetValues(enumType).Cast<Enum>()
            .Where(value => value.ToString().Contains(searchQuery, StringComparison.OrdinalIgnoreCase)
                || value.GetDisplayName().Contains(searchQuery, StringComparison.OrdinalIgnoreCase))
            .Select(value => (TEnum)(object)value)
            .ToList();
        var contains = Expression.Call(typeof(Enumerable), nameof(Enumerable.Contains), [typeof(TEnum)],
            Expression.Constant(matches), selector.Body);
        return query.Where(Expression.Lambda<Func<TEntity, bool>>(contains, selector.Parameters));
    }
}
