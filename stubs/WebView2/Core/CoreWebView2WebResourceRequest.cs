// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2WebResourceRequest
    {
        internal CoreWebView2WebResourceRequest(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }

        public string Method => "GET";
    }
}
