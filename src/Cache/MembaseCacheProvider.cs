/*
 * Implements ICacheProvider on the shared Membase client, rewriting every key as the appSettings
 * value cacheKey, an underscore and the key before it reaches the server. Add returns a value that
 * is already cached and stores entry only on a miss. Set looks the key up first, then chooses
 * Replace or Add.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;

namespace Branebex.Common.Cache
{
    public class MembaseCacheProvider : ICacheProvider
    {
        public static readonly Membase.MembaseClient Client = new Membase.MembaseClient();

        /// <summary>
        /// With cacheKey "shop", the key "user" becomes "shop_user"; a missing setting gives
        /// "_user".
        /// </summary>
        private string CacheKey_Format = ConfigurationManager.AppSettings["cacheKey"] + "_{0}";

        #region 接口实现

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        public object Add(string key, object entry, DateTime utcExpiry)
        {
            object result = entry;
            key = string.Format(CacheKey_Format, key);
            // On a hit, TryGet leaves the cached value in result, and that value is returned
            // instead of entry. The Add mode stores only while the key is still absent on the
            // server.
            if (!Client.TryGet(key, out result))
            {
                Client.Store(Enyim.Caching.Memcached.StoreMode.Add, key, entry, utcExpiry);
                result = entry;
            }

            return result;
        }

        /// <summary>
        /// 获取缓存值
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <returns>缓存值</returns>
        public object Get(string key)
        {
            object result = null;
            key = string.Format(CacheKey_Format, key);
            Client.TryGet(key, out result);

            return result;
        }

        /// <summary>
        /// 移除缓存中的数据
        /// </summary>
        /// <param name="key">缓存键</param>
        public void Remove(string key)
        {
            key = string.Format(CacheKey_Format, key);
            Client.Remove(key);
        }

        /// <summary>
        /// 设置缓存值
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        public void Set(string key, object entry, DateTime utcExpiry)
        {
            object result = entry;
            key = string.Format(CacheKey_Format, key);
            // Replace succeeds only on an existing key and Add only on a missing one, so the
            // lookup decides which mode is used.
            if (Client.TryGet(key, out result))
            {
                Client.Store(Enyim.Caching.Memcached.StoreMode.Replace, key, entry, utcExpiry);
            }
            else
            {
                Client.Store(Enyim.Caching.Memcached.StoreMode.Add, key, entry, utcExpiry);
            }
        }
        #endregion

    }
}
