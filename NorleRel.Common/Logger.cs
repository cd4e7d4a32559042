/*
 * Formats each log line as local time, kind, source and text, writes it to standard error, then
 * raises Logged for listeners such as the server window. EventWriter maps event log entry types
 * onto the same logger.
 */
using System;
using System.Diagnostics;

namespace NorleRel.Common
{
    /// <summary>
    /// 程序日志: 写到标准错误, 并通知服务端窗口
    /// </summary>
    public class Logger
    {
        public static readonly Logger Default = new Logger();

        /// <summary>
        /// 每条日志一行文字
        /// </summary>
        public event Action<string> Logged;

        public void LogError(string source, string text)
        {
            Log("错误", source, text);
        }

        public void LogWarning(string source, string text)
        {
            Log("警告", source, text);
        }

        void Log(string kind, string source, string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} [{2}] {3}", DateTime.Now, kind, source, text);
            Console.Error.WriteLine(line);
            // Copied to a local so that an unsubscribe between the check and the call cannot leave
            // a null handler. Listeners run on the caller's thread.
            Action<string> handler = Logged;
            if (handler != null)
                handler(line);
        }
    }

    /// <summary>
    /// 事件日志
    /// </summary>
    public static class EventWriter
    {
        public static void LogEvent(string message, EventLogEntryType type)
        {
            // Any type other than Error, Information included, is logged as a warning.
            if (type == EventLogEntryType.Error)
                Logger.Default.LogError("EventWriter", message);
            else
                Logger.Default.LogWarning("EventWriter", message);
        }
    }
}
