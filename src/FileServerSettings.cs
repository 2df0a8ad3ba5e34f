/*
 * Holds a user name, password and URL as settable strings, with no logic of its own.
 */
namespace Branebex.Common
{
    /// <summary>
    /// BowindFile server配置
    /// </summary>
    class FileServerSettings
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Url { get; set; }
    }
}
