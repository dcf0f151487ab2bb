using System;
using System.Globalization;
using System.IO;

namespace quameVik.CoreCefSharp
{
    public static class CefSharpSetting
    {
        public static bool IsInitialized { get; internal set; }

        public static bool IsDebug { get; set; }

        public static bool EnableDevTools { get; set; }

        public static bool IsDebugNetLog { get; set; }

        public static bool InnerFormatJson { get; set; }

        public static string CurrentWebView2Version { get; internal set; }

        public static CefLogSeverity Logseverity { get; set; } = CefLogSeverity.Disable;

        public static string LogFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        public static string LangName { get; set; } = CultureInfo.CurrentUICulture.Name;

        public static string BrowserExecutableFolder { get; set; }
    }
}
