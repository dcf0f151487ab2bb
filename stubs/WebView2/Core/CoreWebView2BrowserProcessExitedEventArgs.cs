// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2BrowserProcessExitedEventArgs : EventArgs
    {
        public CoreWebView2BrowserProcessExitKind BrowserProcessExitKind { get; set; }

        public uint BrowserProcessId { get; set; }
    }
}
