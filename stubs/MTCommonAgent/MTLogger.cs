// Stand-in for the maker's MT.Framework.LogManager: writes one line a log to standard error.
using System;

namespace MT.Framework.LogManager
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        DEBUG,
        INFORMATION,
        ERROR
    }

    /// <summary>
    /// 日志
    /// </summary>
    public static class MTLogger
    {
        public static void WriteLog(string message, LogLevel level)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message);
        }

        public static void WriteLog(string message, Exception exception, LogLevel level)
        {
            WriteLog(message + " (" + exception.GetType().FullName + ")", level);
        }
    }
}
