/*
 * Contract for pluggable cache stores, implemented here by HttpCacheProvider; each expiry is
 * passed as a DateTime.
 */
using System;

namespace Branebex.Common.Cache
{
    /// <summary>
    /// 泛形的缓存提供接口
    /// </summary>
    public interface ICacheProvider
    {
        object Add(string key, object entry, DateTime utcExpiry);
        object Get(string key);
        void Remove(string key);
        void Set(string key, object entry, DateTime utcExpiry);
    }
}
