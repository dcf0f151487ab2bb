// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
        /// <summary>
        /// The language and target version arguments are dropped here, unlike WebView2, which keeps
        /// them as options.
        /// </summary>
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null,
            string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false)
        {
            AdditionalBrowserArguments = additionalBrowserArguments;
            AllowSingleSignOnUsingOSPrimaryAccount = allowSingleSignOnUsingOSPrimaryAccount;
        }

        public string AdditionalBrowserArguments { get; set; }

        public bool AllowSingleSignOnUsingOSPrimaryAccount { get; set; }

        public bool AreBrowserExtensionsEnabled { get; set; }

        public CoreWebView2ScrollbarStyle ScrollBarStyle { get; set; }

        public bool IsCustomCrashReportingEnabled { get; set; }

        public bool ExclusiveUserDataFolderAccess { get; set; }

        public bool EnableTrackingPrevention { get; set; } = true;
    }
}
