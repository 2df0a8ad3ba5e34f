/*
 * Two log categories: CommmLog is 0, and ServiceLog, numbered implicitly, is 1.
 */
namespace Branebex.Common.Log
{
    /// <summary>
    /// 日志文件的类型，ServiceLog只能用来记录手动服务相关的日志
    /// </summary>
    public enum LogType
    {
        CommmLog = 0,
        ServiceLog
    }
}
