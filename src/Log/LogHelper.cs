/*
 * Writes messages through NLog at Info, Error or Debug level, or at a level the caller chooses,
 * and names the logger by calling ToString on logType. Every method doubles each single quote
 * before logging, so it's is written as it''s, and a null message throws at that Replace call.
 */
using NLog;
using System;

namespace Branebex.Common.Log
{
    public class LogHelper
    {
        /// <summary>
        /// 写入日志级别(Info)日志
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="message">日志内容</param>
        public static void WriteLog(LogType logType, string message)
        {
            NLog.LogManager.GetLogger(logType.ToString()).Log(LogLevel.Info, message.Replace("'", "''"));
        }

        /// <summary>
        /// 写入严重错误(Error)日志
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="message">日志内容</param>
        public static void WriteErrorLog(LogType logType, string message)
        {
            NLog.LogManager.GetLogger(logType.ToString()).Log(NLog.LogLevel.Error, message.Replace("'", "''"));
        }


        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="message">日志内容</param>
        public static void WriteLog(LogType logType, string message, NLog.LogLevel logLevel)
        {
            // The level is passed straight to NLog, so this overload covers what the three
            // fixed-level methods do, and the same quote doubling applies.
            NLog.LogManager.GetLogger(logType.ToString()).Log(logLevel, message.Replace("'", "''"));
        }

        /// <summary>
        /// 写入调试(Debug)日志
        /// Debug广泛用于开发测试过程中，它将记录特定的函数和方法应用程序正在运行，并且这些问题是可以解决在开发后期，或者前期
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="message">日志内容</param>
        public static void WriteDebugLog(LogType logType, string message)
        {
            NLog.LogManager.GetLogger(logType.ToString()).Log(NLog.LogLevel.Debug, message.Replace("'", "''"));
        }
    }
}
