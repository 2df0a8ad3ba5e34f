using Microsoft.Extensions.DependencyInjection;

namespace Branebex.Common.Cache
{
    /// <summary>
    /// 缓存供应商
    /// </summary>
    public static class CacheProvider
    {
        /// <summary>
        /// 配置（只有 MemoryCacheProvider 有 Config）
        /// </summary>
        public static void Config<T>(IServiceCollection service) where T : MemoryCacheProvider, new()
        {
             // A throwaway T is built only to run its Config against service; the instance is not
             // kept afterwards.
             new T().Config(service);
        }
       
    }
}
