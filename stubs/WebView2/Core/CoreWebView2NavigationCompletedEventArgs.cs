// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(ulong navigationId, int httpStatusCode,
            CoreWebView2WebErrorStatus webErrorStatus)
        {
            NavigationId = navigationId;
            HttpStatusCode = httpStatusCode;
            WebErrorStatus = webErrorStatus;
        }

        public ulong NavigationId { get; }

        public bool IsSuccess => HttpStatusCode > 0 && HttpStatusCode < 400;

        public int HttpStatusCode { get; }

        public CoreWebView2WebErrorStatus WebErrorStatus { get; }
    }
}
