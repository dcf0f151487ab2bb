// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        private const string StandInVersion = "128.0.2739.42";

        private CoreWebView2Environment()
        {
        }

        public string BrowserVersionString => StandInVersion;

        public event EventHandler<CoreWebView2BrowserProcessExitedEventArgs> BrowserProcessExited;

        public static string GetAvailableBrowserVersionString()
        {
            return StandInVersion;
        }

        public static async Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null,
            string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            await Task.Yield();
            Directory.CreateDirectory(userDataFolder);
            return new CoreWebView2Environment();
        }

        /// <summary>
        /// The icon stream is ignored in this stub, so items carry no icon, unlike WebView2, which
        /// shows the icon it is given.
        /// </summary>
        public CoreWebView2ContextMenuItem CreateContextMenuItem(string label, Stream iconStream,
            CoreWebView2ContextMenuItemKind kind)
        {
            return new CoreWebView2ContextMenuItem(label, kind);
        }
    }
}
