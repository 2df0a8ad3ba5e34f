/*
 * Static access point to the current ASP.NET Core request and to dependency injection from code
 * that has no constructor injection. Accessor, ServiceCollection and WebHostEnvironment must be
 * assigned before use, because every member dereferences them without a null check. Each service
 * lookup uses the current request's RequestServices while a request is active, and otherwise
 * RootProvider. MapPath resolves a virtual path under the web root, and GetUserIp reads the client
 * address.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Branebex.Common.Utility
{
    public class HttpHelper
    {
        public static IHostingEnvironment WebHostEnvironment { get; set; }
        public static IHttpContextAccessor Accessor;
        public static IServiceCollection ServiceCollection;
        private static IServiceCollection builtCollection;
        private static IServiceProvider builtProvider;

        /// <summary>
        /// Outside a request, services come from one provider built from ServiceCollection, so its
        /// singletons are shared and it is built again only when ServiceCollection is replaced.
        /// </summary>
        private static IServiceProvider RootProvider
        {
            get
            {
                // This is a reference comparison. Services added to the same collection object
                // after the first build are not seen.
                if (builtCollection != ServiceCollection)
                {
                    builtProvider = ServiceCollection.BuildServiceProvider();
                    builtCollection = ServiceCollection;
                }
                return builtProvider;
            }
        }
        public static HttpContext Current
        {
            get
            {
                // Null when no request is in progress.
                return Accessor.HttpContext;
            }
        }

        public static T GetService<T>() where T : class
        {
            // Inside a request, resolution goes through the request scope, so scoped services are
            // per request. Outside one, they come from the shared root provider.
            if (Accessor.HttpContext != null)
            {
                return Accessor.HttpContext.RequestServices.GetService<T>();
            }
            return RootProvider.GetService<T>();
        }

        public static IEnumerable<T> GetServices<T>()
        {
            if (Accessor.HttpContext != null)
            {
                return Accessor.HttpContext.RequestServices.GetServices<T>();
            }
            return RootProvider.GetServices<T>();
        }
        

        public static object GetService(Type serviceType)
        {
            if (Accessor.HttpContext != null)
            {
                return Accessor.HttpContext.RequestServices.GetService(serviceType);
            }

            return RootProvider.GetService(serviceType);
        }

        public static IEnumerable<object> GetServices(Type serviceType)
        {
            if (Accessor.HttpContext != null)
            {
                return Accessor.HttpContext.RequestServices.GetServices(serviceType);
            }

            return RootProvider.GetServices(serviceType);
        }


        public static string MapPath(string url)
        {

            // For example, "~/img/a.png" becomes "img/a.png" with platform separators, under
            // WebRootPath. Leading separators are stripped because Path.Combine would otherwise
            // return the rooted second path alone.
            return Path.Combine(WebHostEnvironment.WebRootPath, url.TrimStart('~').Replace('/', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));
        }


        /// <summary>
        /// 获取请求客户端`IP`
        /// </summary>
        /// <returns></returns>
        public static string GetUserIp()
        {
            //多用于判断是否存在反向代理；只取最近一层代理添加的地址，客户端自带的值在它之前
            string result = Current.Request.Headers["X-Forwarded-For"].LastOrDefault()?.Split(',').Last().Trim();
            //为空时返回直接连接请求`IP`
            return string.IsNullOrEmpty(result)
                ? Current.Connection.RemoteIpAddress.ToString()
                : result;
        }
    }
}
