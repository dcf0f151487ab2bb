// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Profile
    {
        internal CoreWebView2Profile()
        {
        }

        /// <summary>
        ///     The stand-in keeps no browsing data: there is nothing to clear
        /// </summary>
        public async Task ClearBrowsingDataAsync(CoreWebView2BrowsingDataKinds dataKinds, DateTime startTime, DateTime endTime)
        {
            await Task.Yield();
        }
    }
}
