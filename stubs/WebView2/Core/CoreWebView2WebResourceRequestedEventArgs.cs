// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        internal CoreWebView2WebResourceRequestedEventArgs(string uri, CoreWebView2WebResourceContext resourceContext)
        {
            Request = new CoreWebView2WebResourceRequest(uri);
            ResourceContext = resourceContext;
        }

        public CoreWebView2WebResourceRequest Request { get; }

        public CoreWebView2WebResourceContext ResourceContext { get; }

        public CoreWebView2WebResourceResponse Response { get; set; }
    }
}
