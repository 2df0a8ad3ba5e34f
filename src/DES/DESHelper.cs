/*
 * Registers DesAccessor as the singleton IDesAccessor, so every resolution through dependency
 * injection gets one shared instance.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Branebex.Common.DES
{
    /// <summary>
    /// 提供静态扩展方法
    /// </summary>
    public static class DESHelper
    {
        /// <summary>
        /// 添加对IDesAccessor接口的引用
        /// </summary>
        public static void UseBranebexDes(this IServiceCollection service)
        {
            service.AddSingleton<IDesAccessor, DesAccessor>();
        }
    }
}
