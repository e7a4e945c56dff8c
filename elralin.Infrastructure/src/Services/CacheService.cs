/*
 * A cache-aside helper. Items are stored as JSON strings and read back as fresh deserialized
 * copies.
 */
using System.Text.Json;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;
using elralin.Shared.Abstractions;
using elralin.Shared.AppSettings;

namespace elralin.Infrastructure.Services;

/// <summary>
/// Caches JSON copies of items in the distributed cache (in memory when InMemoryOptions:Cache is
/// on), with the expirations of CacheOptions.
/// </summary>
public sealed class CacheService(IDistributedCache cache, IOptions<CacheOptions> cacheOptions) : ICacheService, IAppService
{
    public async Task<TItem> GetOrCreateAsync<TItem>(string cacheKey, Func<Task<TItem>> factory)
    {
        // On a hit the stored JSON is deserialized, so changing the returned object does not
        // change the cache.
        var cached = await cache.GetStringAsync(cacheKey);
        if (cached is not null)
            return JsonSerializer.Deserialize<TItem>(cached)!;

        // On a miss the factory runs and its result is stored. Two concurrent misses on one key
        // both run the factory.
        var item = await factory();
        // The entry is dropped at whichever comes first: the absolute hours pass, or the sliding
        // seconds pass without a read.
        await cache.SetStringAsync(cacheKey, JsonSerializer.Serialize(item), new DistributedCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(cacheOptions.Value.AbsoluteExpirationInHours),
            SlidingExpiration = TimeSpan.FromSeconds(cacheOptions.Value.SlidingExpirationInSeconds)
        });

        return item;
    }

    public Task RemoveAsync(string cacheKey) => cache.RemoveAsync(cacheKey);
}
