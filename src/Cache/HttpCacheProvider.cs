/*
 * Cache provider backed by the ASP.NET cache of the current HTTP request, so each call needs
 * HttpContext.Current. Entries get high priority and a sliding expiration as long as the time left
 * until the given expiry.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

namespace Branebex.Common.Cache
{
    public class HttpCacheProvider : ICacheProvider
    {
        static System.Web.Caching.Cache cache { get { return HttpContext.Current.Cache; } }

        static HttpCacheProvider()
        {

        }

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        /// <returns>键值对象</returns>
        public object Add(string key, object entry, DateTime utcExpiry)
        {
            // Add never overwrites: an existing value wins and is returned; otherwise the new
            // entry is inserted and returned.
            var result = Get(key);
            if (result == null)
            {
                // The expiry becomes a window: an expiry one hour ahead gives a one-hour sliding
                // span, so the entry stays while it is read at least once an hour.
                cache.Insert(key, entry, null, System.Web.Caching.Cache.NoAbsoluteExpiration, utcExpiry.ToUniversalTime().Subtract(DateTime.UtcNow), CacheItemPriority.High, null);
                result = entry;
            }
            return result;
        }

        /// <summary>
        /// 获取缓存值，不存在则ruturn null
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <returns>缓存值</returns>
        public object Get(string key)
        {
            return cache[key];
        }

        /// <summary>
        /// 移除缓存中的数据
        /// </summary>
        /// <param name="key">缓存键</param>
        public void Remove(string key)
        {
            cache.Remove(key);
        }

        /// <summary>
        /// 设置缓存值
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        public void Set(string key, object entry, DateTime utcExpiry)
        {
            //这里要先判断key是否已经缓存
            var result = Get(key);
            // Both branches insert the same way, so Set replaces any existing value.
            if (result == null)
            {
                cache.Insert(key, entry, null, System.Web.Caching.Cache.NoAbsoluteExpiration, utcExpiry.ToUniversalTime().Subtract(DateTime.UtcNow), CacheItemPriority.High, null);
                result = entry;
            }
            else
                cache.Insert(key, entry, null, System.Web.Caching.Cache.NoAbsoluteExpiration, utcExpiry.ToUniversalTime().Subtract(DateTime.UtcNow), CacheItemPriority.High, null);
        }
    }
}
