using System;

namespace quameVik.CoreCefSharp
{
    public class WebNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs(string url, bool canGoBack, bool canGoForward)
        {
            Url = url;
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
        }

        public string Url { get; }

        public bool CanGoBack { get; }

        public bool CanGoForward { get; }
    }
}
