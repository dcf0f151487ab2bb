using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace quameVik.CoreCefSharp
{
    /// <summary>
    ///     The library's start: call Initialize on the UI thread, then Create each control
    /// </summary>
    public static class EdgeView
    {
        public static TaskFactory UITaskFactory { get; private set; }

        public static void Initialize()
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            UITaskFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
            CefSharpSetting.CurrentWebView2Version = CoreWebView2Environment.GetAvailableBrowserVersionString();
            CefSharpSetting.IsInitialized = true;
        }

        public static WebView2Control Create(string url, int width, int height, string cachePath)
        {
            return new WebView2Control(url, width, height, cachePath);
        }
    }
}
