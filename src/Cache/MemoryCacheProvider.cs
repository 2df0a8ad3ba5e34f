/*
 * Wraps an IMemoryCache behind ICacheProvider so objects can be stored, read, replaced and removed
 * by string key. Both Add overloads first drop any existing entry for the key, then write a fresh
 * entry with an absolute expiry and return the stored object. The Set overloads only forward to
 * Add. Config registers the memory cache service. Every other method needs the constructor that
 * supplies an IMemoryCache, because the parameterless one leaves cache unset.
 */
using System;
using Microsoft.Extensions.Caching.Memory;


namespace Branebex.Common.Cache
{
    public class MemoryCacheProvider : ICacheProvider
    {
        private IMemoryCache cache { get; set; }
        public MemoryCacheProvider()
        {

        }
        public MemoryCacheProvider(IMemoryCache _cache)
        {
            cache = _cache;
        }

        public void Config(Microsoft.Extensions.DependencyInjection.IServiceCollection service)
        {
            Microsoft.Extensions.DependencyInjection.MemoryCacheServiceCollectionExtensions.AddMemoryCache(service);
        }

        public object Add(string key, object entry)
        {
            // Get returns null both for a missing key and for a stored null, so a stored null is
            // not removed first.
            object value = Get(key);
            if (value != null) cache.Remove(key);
            // MemoryCache commits the entry when it is disposed at the end of the using block, so
            // Value must be set inside it.
            using (var cacheEntry = cache.CreateEntry(key))
            {
                // The expiry is two years from local now, so the entry effectively never expires.
                cacheEntry.AbsoluteExpiration = DateTime.Now.AddYears(2);
                cacheEntry.Value = entry;
            }

            return entry;


        }

        public object Add(string key, object entry, DateTime utcExpiry)
        {
            object value = Get(key);
            if (value != null) cache.Remove(key);
            using (var cacheEntry = cache.CreateEntry(key))
            {
                // A DateTime with Utc kind converts to offset zero; Local or Unspecified kinds
                // take the local offset.
                cacheEntry.AbsoluteExpiration = utcExpiry;
                cacheEntry.Value = entry;
            }

            return entry;

        }

        public object Get(string key)
        {
            if (cache.TryGetValue(key, out object value))
            {
                return value;
            }
            return null;
        }

        public void Remove(string key)
        {
            cache.Remove(key);
        }

        public void Set(string key, object entry)
        {
            this.Add(key, entry);
        }

        public void Set(string key, object entry, DateTime utcExpiry)
        {
            this.Add(key, entry,utcExpiry);
        }
    }
}
