// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(Exception initializationException)
        {
            InitializationException = initializationException;
        }

        public bool IsSuccess => InitializationException == null;

        public Exception InitializationException { get; }
    }
}
