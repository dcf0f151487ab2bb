// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;
using System.Collections.Generic;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2ContextMenuRequestedEventArgs : EventArgs
    {
        internal CoreWebView2ContextMenuRequestedEventArgs(IList<CoreWebView2ContextMenuItem> menuItems)
        {
            MenuItems = menuItems;
        }

        public IList<CoreWebView2ContextMenuItem> MenuItems { get; }

        public CoreWebView2Deferral GetDeferral()
        {
            return new CoreWebView2Deferral();
        }
    }
}
