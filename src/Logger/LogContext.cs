using System;
using System.IO;

namespace quameVik.CoreCefSharp.Logger
{
    /// <summary>
    ///     Writes the library's lines to a dated log file in CefSharpSetting.LogFolder
    /// </summary>
    public static class LogContext
    {
        private static readonly object WriteLock = new object();

        public static void Log(string message, string source)
        {
            Log(message, source, false);
        }

        public static void Log(string message, string source, bool skip)
        {
            if (skip) return;
            var now = ConvertToEast8Time(DateTime.Now);
            try
            {
                lock (WriteLock)
                {
                    Directory.CreateDirectory(CefSharpSetting.LogFolder);
                    File.AppendAllText(Path.Combine(CefSharpSetting.LogFolder, $"{now:yyyyMMdd}.log"),
                        $"{now:yyyy-MM-dd HH:mm:ss.fff} [{source}] {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
            }
        }

        public static void Log(Exception ex, string source)
        {
            Log(ex.ToString(), source);
        }

        public static void LogTimeDifference(DateTime since, string message)
        {
            Log($"{message}: {(DateTime.Now - since).TotalMilliseconds:F0} ms", nameof(LogTimeDifference));
        }

        public static DateTime ConvertToEast8Time(DateTime time)
        {
            return time.ToUniversalTime().AddHours(8);
        }
    }
}
