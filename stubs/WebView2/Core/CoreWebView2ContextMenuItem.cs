// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;
using System.Threading;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2ContextMenuItem
    {
        private static int _lastCommandId;

        internal CoreWebView2ContextMenuItem(string label, CoreWebView2ContextMenuItemKind kind)
        {
            Label = label;
            Kind = kind;
            CommandId = Interlocked.Increment(ref _lastCommandId);
        }

        public string Label { get; }

        public CoreWebView2ContextMenuItemKind Kind { get; }

        public int CommandId { get; }

        public event EventHandler<object> CustomItemSelected;

        /// <summary>
        ///     Page side: the user chooses this item
        /// </summary>
        public void Choose()
        {
            CustomItemSelected?.Invoke(this, null);
        }
    }
}
