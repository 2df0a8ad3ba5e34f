using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;

namespace Branebex.Common.Cache
{
    public class MembaseCacheProvider : ICacheProvider
    {
        /// <summary>
        /// One client is shared by every instance and thread.
        /// </summary>
        public static readonly Membase.MembaseClient Client = new Membase.MembaseClient();

        /// <summary>
        /// Keys get the configured cacheKey prefix and an underscore. With cacheKey "app", key
        /// "user" is stored as "app_user".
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
            // On a hit, TryGet overwrites result, so the stored value is returned instead of
            // entry.
            if (!Client.TryGet(key, out result))
            {
                // StoreMode.Add writes only if the server still lacks the key, so a value stored
                // by another client in between is kept.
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
            // Replace when present and Add when absent; both pass utcExpiry on to the server.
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


    /// <summary>
    /// Talks to an HTTP cache service under the xixicache root, using GET requests to manager/get,
    /// manager/set and manager/del.
    /// </summary>
    public class XXProvider : ICacheProvider
    {
        private string XXRoot = ConfigurationManager.AppSettings["xixicache"] + "/";
        private string CacheKey_Format = ConfigurationManager.AppSettings["cacheKey"] + "_{0}";

        /// <summary>
        /// 36000 seconds is 10 hours. Every entry gets this lifetime; utcExpiry is not sent.
        /// </summary>
        private const int expire = 36000;//秒*10小时

        /// <summary>
        /// Any exception, including an error status raised by GetResponse, counts as a miss. A hit
        /// yields the body as a UTF-8 string, not the original object type.
        /// </summary>
        bool TryGet(string key, out object value)
        {
            value = null;
            try
            {
                Uri uri = new Uri(XXRoot + "manager/get?k=" + key);
                System.Net.WebRequest request = System.Net.WebRequest.Create(uri);
                System.Net.WebResponse myResponse = request.GetResponse(); 
                System.IO.Stream ReceiveStream = myResponse.GetResponseStream();//得到回写的字节流
                // The buffer is sized from Content-Length. A response without that header reports
                // -1, fails here and is treated as a miss.
                byte[] XXKey = new byte[myResponse.ContentLength];
                int offset = 0;
                int read;
                while (offset < XXKey.Length && (read = ReceiveStream.Read(XXKey, offset, XXKey.Length - offset)) > 0)
                    offset += read;
                myResponse.Close();
                value = System.Text.Encoding.UTF8.GetString(XXKey);
                return true;
            }
            catch (System.Net.WebException e)
            {
                // An error status (a miss) still holds a response that must be closed.
                e.Response?.Close();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        bool Store(string key, object value)
        {
            try
            {
                // The value travels as JSON, so Get later returns that JSON text.
                Uri uri = new Uri(XXRoot + "manager/set?k=" + key + "&v=" + Uri.EscapeDataString(Branebex.Common.JSON.ConvertJsonToObject.ToJson(value)) + "&e=" + expire);
                System.Net.WebRequest request = System.Net.WebRequest.Create(uri);
                request.GetResponse().Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        bool Delete(string key)
        {
            try
            {
                Uri uri = new Uri(XXRoot + "manager/del?k=" + key);
                System.Net.WebRequest request = System.Net.WebRequest.Create(uri);
                request.GetResponse().Close();
                return true;
            }
            catch (System.Net.WebException e)
            {
                e.Response?.Close();
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        public object Add(string key, object entry, DateTime utcExpiry)
        {
            object value = entry;
            key = String.Format(CacheKey_Format, key);
            if (!TryGet(key, out value))
            {
                Store(key, entry);
                value = entry;
            }

            return value;
        }

        public object Get(string key)
        {
            object value = null;
            key = string.Format(CacheKey_Format, key);
            TryGet(key, out value);

            return value;
        }

        public void Remove(string key)
        {
            key = string.Format(CacheKey_Format, key);
            Delete(key);

        }

        public void Set(string key, object entry, DateTime utcExpiry)
        {
            object result = entry;
            key = string.Format(CacheKey_Format, key);
            // Both branches store, so Set always overwrites.
            if (TryGet(key, out result))
            {
                Store(key, entry);
            }
            else
            {
                Store(key, entry);
            }
        }
    }
}
