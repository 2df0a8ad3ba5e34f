/*
 * Implements ICacheProvider against an HTTP cache service whose root is the appSettings value
 * xixicache. It calls manager/get, manager/set and manager/del with the prefixed key in k. Values
 * go out as JSON with the fixed expire lifetime, so utcExpiry is not used, and they come back as
 * the raw response text rather than the original object. Every request failure is caught and turns
 * into a miss or a false result.
 */
using System;
using System.Configuration;

namespace Branebex.Common.Cache
{
    public class XXProvider : ICacheProvider
    {
        private string XXRoot = ConfigurationManager.AppSettings["xixicache"] + "/";
        private string CacheKey_Format = ConfigurationManager.AppSettings["cacheKey"] + "_{0}";

        private const int expire = 36000;//秒*10小时

        bool TryGet(string key, out object value)
        {
            value = null;
            try
            {
                Uri uri = new Uri(XXRoot + "manager/get?k=" + key);
                System.Net.WebRequest request = System.Net.WebRequest.Create(uri);
                System.Net.WebResponse myResponse = request.GetResponse(); 
                System.IO.Stream ReceiveStream = myResponse.GetResponseStream();//得到回写的字节流
                // The buffer is sized from ContentLength. A response without that header reports
                // -1, the allocation throws, and the catch below turns this into a miss.
                byte[] body = new byte[myResponse.ContentLength];
                int offset = 0;
                int read;
                // Read may return fewer bytes than asked for, so the loop runs until the buffer is
                // full or the stream ends.
                while (offset < body.Length && (read = ReceiveStream.Read(body, offset, body.Length - offset)) > 0)
                    offset += read;
                myResponse.Close();
                value = System.Text.Encoding.UTF8.GetString(body);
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
                // EscapeDataString keeps the JSON text intact inside the query string, and e
                // always carries the fixed expire value.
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
            // A hit returns the cached JSON text. On a miss, entry is returned whether or not
            // Store succeeded.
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
