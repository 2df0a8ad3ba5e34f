using System;
using System.Collections.Generic;
using System.Configuration;

namespace Branebex.Common.Cache
{
    /// <summary>
    /// 缓存工具类
    /// </summary>
    public static class CacheHelper
    {
        private static readonly ICacheProvider cacheProvider;

        /// <summary>
        /// The web cache is assigned first so it stays in use if the reflected lookup throws, for
        /// example when the CacheProvider setting is absent. The type name is resolved only inside
        /// the assembly that declares ICacheProvider.
        /// </summary>
        static CacheHelper()
        {
            cacheProvider = new HttpCacheProvider();
            try
            {
                cacheProvider = (ICacheProvider)typeof(ICacheProvider).Assembly.CreateInstance(ConfigurationManager.AppSettings["CacheProvider"]); //反射轻松改变存储地方//;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        /// <returns>键值对象</returns>
        public static object Add(string key, object entry)
        {
            // The default lifetime is one hour past the local clock; the providers take a local
            // time as the same moment in UTC.
            return cacheProvider.Add(key, entry, DateTime.Now.AddHours(1));
        }

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        /// <param name="utcExpiry">到什么时间失效</param>
        /// <returns>键值对象</returns>
        public static object Add(string key, object entry, DateTime utcExpiry)
        {
            // Whether an existing value is kept or returned is decided by the configured provider.
            return cacheProvider.Add(key, entry, utcExpiry);
        }

        /// <summary>
        /// 获取缓存值
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <returns>缓存值</returns>
        public static object Get(string key)
        {
            return cacheProvider.Get(key);
        }

        /// <summary>
        /// 移除缓存中的数据
        /// </summary>
        /// <param name="key">缓存键</param>
        public static void Remove(string key)
        {
            cacheProvider.Remove(key);
        }

        /// <summary>
        /// 设置缓存值
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        public static void Set(string key, object entry)
        {
            cacheProvider.Set(key, entry, DateTime.Now.AddHours(1));
        }

        /// <summary>
        /// 设置缓存值
        /// </summary>
        /// <param name="key">缓存键</param>
        /// <param name="entry">缓存值</param>
        /// <param name="utcExpiry">到什么时间失效</param>
        public static void Set(string key, object entry, DateTime utcExpiry)
        {
            cacheProvider.Set(key, entry, utcExpiry);
        }
    }
}
