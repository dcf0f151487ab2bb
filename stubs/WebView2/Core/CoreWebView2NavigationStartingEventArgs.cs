// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri, ulong navigationId, bool isRedirected)
        {
            Uri = uri;
            NavigationId = navigationId;
            IsRedirected = isRedirected;
        }

        public string Uri { get; }

        public ulong NavigationId { get; }

        public bool IsRedirected { get; }

        public bool IsUserInitiated => false;

        public bool Cancel { get; set; }
    }
}
