/*
 * Cache contract: fetch by key, building the value through a factory, or evict.
 */
namespace elralin.Shared.Abstractions;

public interface ICacheService
{
    Task<TItem> GetOrCreateAsync<TItem>(string cacheKey, Func<Task<TItem>> factory);
    Task RemoveAsync(string cacheKey);
}
