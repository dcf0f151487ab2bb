// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Each flag is only stored in this stub; in WebView2 these settings change how the page and
    /// the browser behave.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;

        public bool AreDevToolsEnabled { get; set; } = true;

        public bool AreDefaultContextMenusEnabled { get; set; } = true;

        public bool AreDefaultScriptDialogsEnabled { get; set; } = true;

        public bool IsScriptEnabled { get; set; } = true;

        public bool AreHostObjectsAllowed { get; set; } = true;

        public bool IsBuiltInErrorPageEnabled { get; set; } = true;

        public bool IsStatusBarEnabled { get; set; } = true;

        public bool IsZoomControlEnabled { get; set; } = true;

        public bool IsPinchZoomEnabled { get; set; } = true;

        public bool IsPasswordAutosaveEnabled { get; set; }

        public bool IsGeneralAutofillEnabled { get; set; } = true;

        public bool IsReputationCheckingRequired { get; set; } = true;

        public CoreWebView2PdfToolbarItems HiddenPdfToolbarItems { get; set; }
    }
}
