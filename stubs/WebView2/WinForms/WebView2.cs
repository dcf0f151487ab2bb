// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private Uri _source;

        public CoreWebView2 CoreWebView2 { get; private set; }

        /// <summary>
        /// This value is only stored here; in WebView2, setting it rescales the page.
        /// </summary>
        public double ZoomFactor { get; set; } = 1;

        public bool AllowExternalDrop { get; set; } = true;

        public bool CanGoBack => CoreWebView2?.CanGoBack == true;

        public bool CanGoForward => CoreWebView2?.CanGoForward == true;

        /// <summary>
        ///     Setting it navigates, unless it is the current address; before the CoreWebView2 exists it is only kept
        /// </summary>
        public Uri Source
        {
            get => CoreWebView2 != null ? new Uri(CoreWebView2.Source) : _source;
            set
            {
                if (CoreWebView2 == null)
                    _source = value;
                else if (value.AbsoluteUri != CoreWebView2.Source)
                    CoreWebView2.Navigate(value.AbsoluteUri);
            }
        }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// The environment argument is ignored in this stub, unlike WebView2, which creates its
        /// browser from that environment.
        /// </summary>
        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            await Task.Yield();
            if (CoreWebView2 != null) return;

            CoreWebView2 = new CoreWebView2();
            CoreWebView2.NavigationStarting += (sender, e) => NavigationStarting?.Invoke(this, e);
            CoreWebView2.NavigationCompleted += (sender, e) => NavigationCompleted?.Invoke(this, e);
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(null));
        }

        public void GoBack()
        {
            CoreWebView2?.GoBack();
        }

        public void GoForward()
        {
            CoreWebView2?.GoForward();
        }

        public void Reload()
        {
            CoreWebView2?.Reload();
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            return CoreWebView2.ExecuteScriptAsync(script);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
