using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using elralin.Shared.Responses;

namespace elralin.Shared.Extensions;

/// <summary>
/// Paging and enum search over database queries.
/// </summary>
public static class QueryableExtensions
{
    /// <summary>
    /// Counts the query, then reads the asked page (pages start at 1; a page number below 1 reads
    /// the first page). Database queries run asynchronously, lists in memory as they are.
    /// </summary>
    public static async Task<PagedResult<T>> ToPagedResultAsync<T>(this IQueryable<T> query, int pageNumber, int pageSize)
    {
        pageNumber = Math.Max(pageNumber, 1);
        var page = query.Skip((pageNumber - 1) * pageSize).Take(pageSize);
        if (query.Provider is not Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider)
            return new PagedResult<T>(page.ToList(), query.Count(), pageNumber, pageSize);

        var totalCount = await query.CountAsync();
        return new PagedResult<T>(await page.ToListAsync(), totalCount, pageNumber, pageSize);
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
