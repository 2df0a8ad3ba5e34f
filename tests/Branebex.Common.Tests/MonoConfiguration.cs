using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Branebex.Common.Tests
{
    internal static class MonoConfiguration
    {
        /// <summary>
        /// Under Mono the first use of System.Web's runtime in a process that is no ASP.NET
        /// application (HttpUtility, HttpContext.Current) swaps ConfigurationManager's config system
        /// for the web one, which has none of the test assembly's appSettings. This runs that
        /// swap once before any test and puts the test assembly's own config system back.
        /// </summary>
        [ModuleInitializer]
        internal static void KeepAppSettings()
        {
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var saved = configSystem.GetValue(null);
            System.Web.HttpUtility.UrlEncode("a b", System.Text.Encoding.UTF8);
            var unused = System.Web.HttpContext.Current;
            configSystem.SetValue(null, saved);
        }
    }
}
