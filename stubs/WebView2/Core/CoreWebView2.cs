// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
// It runs no JavaScript: the page's side is played through the members marked "Page side".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private static readonly HttpClient Http =
            new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false })
            {
                Timeout = TimeSpan.FromSeconds(30)
            };

        private readonly List<string> _history = new List<string>();
        private readonly Dictionary<string, string> _documentScripts = new Dictionary<string, string>();
        private readonly List<string> _resourceFilters = new List<string>();
        private int _historyIndex = -1;
        private ulong _lastNavigationId;
        private ulong _loadingNavigationId;

        internal CoreWebView2()
        {
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public CoreWebView2Profile Profile { get; } = new CoreWebView2Profile();

        public string Source { get; private set; } = "about:blank";

        public bool CanGoBack => _historyIndex > 0;

        public bool CanGoForward => _historyIndex < _history.Count - 1;

        /// <summary>
        ///     Page side: every script the page received, run or added on document creation
        /// </summary>
        public List<string> Scripts { get; } = new List<string>();

        /// <summary>
        ///     Page side: answers ExecuteScriptAsync as the page would, in JSON; unset, the answer is "null"
        /// </summary>
        public Func<string, string> PageAnswer { get; set; }

        public Dictionary<string, object> HostObjects { get; } = new Dictionary<string, object>();

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2ContentLoadingEventArgs> ContentLoading;
        public event EventHandler<CoreWebView2DOMContentLoadedEventArgs> DOMContentLoaded;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> FrameNavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> FrameNavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2ProcessFailedEventArgs> ProcessFailed;
        public event EventHandler<CoreWebView2ContextMenuRequestedEventArgs> ContextMenuRequested;
        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        public void Navigate(string uri)
        {
            Load(uri, -1);
        }

        public void GoBack()
        {
            if (CanGoBack) Load(_history[_historyIndex - 1], _historyIndex - 1);
        }

        public void GoForward()
        {
            if (CanGoForward) Load(_history[_historyIndex + 1], _historyIndex + 1);
        }

        public void Reload()
        {
            Load(Source, _historyIndex);
        }

        public void Stop()
        {
            _loadingNavigationId = 0;
        }

        public void OpenTaskManagerWindow()
        {
        }

        public async Task<string> ExecuteScriptAsync(string javaScript)
        {
            Scripts.Add(javaScript);
            await Task.Yield();
            return PageAnswer?.Invoke(javaScript) ?? "null";
        }

        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            Scripts.Add(javaScript);
            var id = Guid.NewGuid().ToString();
            _documentScripts.Add(id, javaScript);
            return Task.FromResult(id);
        }

        public void RemoveScriptToExecuteOnDocumentCreated(string id)
        {
            _documentScripts.Remove(id);
        }

        public void AddHostObjectToScript(string name, object rawObject)
        {
            HostObjects[name] = rawObject;
        }

        public void RemoveHostObjectFromScript(string name)
        {
            HostObjects.Remove(name);
        }

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
            _resourceFilters.Add(uri);
        }

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext,
            CoreWebView2WebResourceRequestSourceKinds requestSourceKinds)
        {
            _resourceFilters.Add(uri);
        }

        public void RemoveWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext)
        {
            _resourceFilters.Remove(uri);
        }

        public void RemoveWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext,
            CoreWebView2WebResourceRequestSourceKinds requestSourceKinds)
        {
            _resourceFilters.Remove(uri);
        }

        /// <summary>
        ///     Page side: the page posts a web message
        /// </summary>
        public void PostMessageFromPage(string webMessageAsJson)
        {
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(Source, webMessageAsJson));
        }

        /// <summary>
        ///     Page side: a frame of the page navigates
        /// </summary>
        public async Task NavigateFrameAsync(string uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri, ++_lastNavigationId, false);
            FrameNavigationStarting?.Invoke(this, starting);
            if (starting.Cancel) return;

            var (status, _, error) = await FetchAsync(uri);
            FrameNavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(starting.NavigationId, status, error));
        }

        /// <summary>
        ///     Page side: the page's render process crashes
        /// </summary>
        public void CrashRenderProcess()
        {
            ProcessFailed?.Invoke(this, new CoreWebView2ProcessFailedEventArgs(
                CoreWebView2ProcessFailedKind.RenderProcessExited, CoreWebView2ProcessFailedReason.Crashed, -1));
        }

        /// <summary>
        ///     Page side: the user opens the context menu; returns the items shown
        /// </summary>
        public IList<CoreWebView2ContextMenuItem> OpenContextMenu()
        {
            var items = new List<CoreWebView2ContextMenuItem>();
            if (!Settings.AreDefaultContextMenusEnabled) return items;

            items.Add(new CoreWebView2ContextMenuItem("Back", CoreWebView2ContextMenuItemKind.Command));
            items.Add(new CoreWebView2ContextMenuItem("Reload", CoreWebView2ContextMenuItemKind.Command));
            items.Add(new CoreWebView2ContextMenuItem("", CoreWebView2ContextMenuItemKind.Separator));
            items.Add(new CoreWebView2ContextMenuItem("Inspect", CoreWebView2ContextMenuItemKind.Command));
            ContextMenuRequested?.Invoke(this, new CoreWebView2ContextMenuRequestedEventArgs(items));
            return items;
        }

        private async void Load(string uri, int historyIndex)
        {
            var id = ++_lastNavigationId;
            _loadingNavigationId = id;
            await Task.Yield();

            var redirected = false;
            while (true)
            {
                var starting = new CoreWebView2NavigationStartingEventArgs(uri, id, redirected);
                NavigationStarting?.Invoke(this, starting);
                if (starting.Cancel || _loadingNavigationId != id) break;

                if (_resourceFilters.Count > 0)
                    WebResourceRequested?.Invoke(this,
                        new CoreWebView2WebResourceRequestedEventArgs(uri, CoreWebView2WebResourceContext.Document));

                var (status, location, error) = await FetchAsync(uri);
                if (_loadingNavigationId != id) break;

                if (location != null)
                {
                    uri = new Uri(new Uri(uri), location).AbsoluteUri;
                    redirected = true;
                    continue;
                }

                Commit(uri, historyIndex);
                if (status > 0 && status < 400)
                {
                    ContentLoading?.Invoke(this, new CoreWebView2ContentLoadingEventArgs(id));
                    DOMContentLoaded?.Invoke(this, new CoreWebView2DOMContentLoadedEventArgs(id));
                }

                _loadingNavigationId = 0;
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(id, status, error));
                return;
            }

            NavigationCompleted?.Invoke(this,
                new CoreWebView2NavigationCompletedEventArgs(id, 0, CoreWebView2WebErrorStatus.OperationCanceled));
        }

        private void Commit(string uri, int historyIndex)
        {
            Source = uri;
            if (historyIndex >= 0)
            {
                _historyIndex = historyIndex;
                return;
            }

            _history.RemoveRange(_historyIndex + 1, _history.Count - _historyIndex - 1);
            _history.Add(uri);
            _historyIndex = _history.Count - 1;
        }

        /// <summary>
        ///     The status code, the address of a redirect, and the error of a failed load
        /// </summary>
        private static async Task<(int, string, CoreWebView2WebErrorStatus)> FetchAsync(string uri)
        {
            var address = new Uri(uri);
            if (address.Scheme == "about") return (200, null, CoreWebView2WebErrorStatus.Unknown);
            if (address.IsFile)
                return File.Exists(address.LocalPath) ? (200, null, CoreWebView2WebErrorStatus.Unknown) : (0, null, CoreWebView2WebErrorStatus.Unknown);
            if (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps)
                return (0, null, CoreWebView2WebErrorStatus.Unknown);

            try
            {
                using (var response = await Http.GetAsync(address, HttpCompletionOption.ResponseHeadersRead))
                {
                    var status = (int)response.StatusCode;
                    var location = status / 100 == 3 ? response.Headers.Location?.OriginalString : null;
                    return (status, location, CoreWebView2WebErrorStatus.Unknown);
                }
            }
            catch (TaskCanceledException)
            {
                return (0, null, CoreWebView2WebErrorStatus.Timeout);
            }
            catch (HttpRequestException ex)
            {
                var nameFailed = (ex.InnerException as WebException)?.Status == WebExceptionStatus.NameResolutionFailure;
                return (0, null, nameFailed ? CoreWebView2WebErrorStatus.HostNameNotResolved : CoreWebView2WebErrorStatus.CannotConnect);
            }
        }
    }
}
