/*
 * Checks that LogHelper's info, error, debug and warning writes all land in the same dated NLog
 * file for one log type. A fresh marker in every message keeps lines from earlier runs from
 * satisfying the assertions.
 */
using System;
using System.IO;
using Branebex.Common.Log;
using Xunit;

namespace Branebex.Common.Tests
{
    public class LogTests
    {
        [Fact]
        public void LogHelperWritesEachLevelThroughNLog()
        {
            var marker = Guid.NewGuid().ToString("N");
            LogHelper.WriteLog(LogType.ServiceLog, marker + " it's info");
            LogHelper.WriteErrorLog(LogType.ServiceLog, marker + " error");
            LogHelper.WriteDebugLog(LogType.ServiceLog, marker + " debug");
            LogHelper.WriteLog(LogType.ServiceLog, marker + " warn", NLog.LogLevel.Warn);
            // Flushing before the read is what makes buffered lines visible in the file.
            NLog.LogManager.Flush();

            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "ServiceLog-" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            var text = File.ReadAllText(file);
            // The expected text has the apostrophe doubled, so the file holds the message with
            // each single quote written as two.
            Assert.Contains("|INFO|ServiceLog|" + marker + " it''s info", text);
            Assert.Contains("|ERROR|ServiceLog|" + marker + " error", text);
            Assert.Contains("|DEBUG|ServiceLog|" + marker + " debug", text);
            Assert.Contains("|WARN|ServiceLog|" + marker + " warn", text);
        }
    }
}
