/*
 * Stand-in for the CMS object cache, kept in memory. ReadThrough returns the cached value while
 * it is fresh; otherwise it reads, and keeps the result for the policy's sliding time, or not at
 * all under CacheEvictionPolicy.Empty. ReadStrategy.Wait lets one reader build while the others
 * wait.
 */
using Microsoft.Extensions.Caching.Memory;

namespace EPiServer.Framework.Cache;

public enum CacheTimeoutType
{
    Sliding
}

public enum ReadStrategy
{
    Wait
}

public class CacheEvictionPolicy
{
    public static readonly CacheEvictionPolicy Empty = new(null, CacheTimeoutType.Sliding);

    public CacheEvictionPolicy(TimeSpan? expiration, CacheTimeoutType timeoutType)
    {
        Expiration = expiration;
        TimeoutType = timeoutType;
    }

    public TimeSpan? Expiration { get; }
    public CacheTimeoutType TimeoutType { get; }
}

public interface ISynchronizedObjectInstanceCache
{
    T ReadThrough<T>(string key, Func<T> readValue, Func<T, CacheEvictionPolicy> evictionPolicy, ReadStrategy readStrategy) where T : class;
}

public class MemoryObjectInstanceCache : ISynchronizedObjectInstanceCache
{
    private readonly MemoryCache _cache = new(new MemoryCacheOptions());

    public T ReadThrough<T>(string key, Func<T> readValue, Func<T, CacheEvictionPolicy> evictionPolicy, ReadStrategy readStrategy) where T : class
    {
        if (_cache.TryGetValue(key, out T cached)) return cached;
        lock (_cache)
        {
            if (_cache.TryGetValue(key, out cached)) return cached;
            var value = readValue();
            var policy = evictionPolicy(value);
            if (policy?.Expiration is TimeSpan expiration)
                _cache.Set(key, value, new MemoryCacheEntryOptions { SlidingExpiration = expiration });
            return value;
        }
    }
}
