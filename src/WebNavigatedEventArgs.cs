namespace quameVik.CoreCefSharp
{
    public class WebNavigatedEventArgs : WebNavigatingEventArgs
    {
        public WebNavigatedEventArgs(string url, bool canGoBack, bool canGoForward, int httpStatusCode)
            : base(url, canGoBack, canGoForward)
        {
            HttpStatusCode = httpStatusCode;
        }

        public int HttpStatusCode { get; }
    }
}
