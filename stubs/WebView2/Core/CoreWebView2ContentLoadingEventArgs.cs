// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2ContentLoadingEventArgs : EventArgs
    {
        internal CoreWebView2ContentLoadingEventArgs(ulong navigationId)
        {
            NavigationId = navigationId;
        }

        public ulong NavigationId { get; }

        public bool IsErrorPage => false;
    }
}
