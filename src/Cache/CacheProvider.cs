using Microsoft.Extensions.DependencyInjection;

namespace Branebex.Common.Cache
{
    /// <summary>
    /// 缓存供应商
    /// </summary>
    public static class CacheProvider
    {
        /// <summary>
        /// 配置
        /// </summary>
        public static void Config<T>(IServiceCollection service) where T : ICacheProvider, new()
        {
             new T().Config(service);
        }
       
    }
}
