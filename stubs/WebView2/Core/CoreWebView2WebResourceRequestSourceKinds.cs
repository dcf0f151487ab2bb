// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceRequestSourceKinds
    {
        All
    }
}
