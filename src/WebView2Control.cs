/*
 * Hosts a WebView2 browser inside a WinForms control. It creates a browser environment with its
 * own user data folder and command-line switches, and forwards browser activity to .NET events.
 * The constructor creates a hidden WebView2 child and starts environment creation. InitializeAsync
 * then waits for that environment, initializes the core, wires the core events and the optional
 * custom context menu, and loads the first URL. Scripts injected on each content load post mouse,
 * drag, drop and double-click messages, which OnReceivedMessage sends through ClickDocument to the
 * events. _historyPosition keeps a vertical scroll offset per URL, which is restored after Back.
 * NavigateAsync blocks a worker on _webView2AsyncWait until OnNavigatedCompleted signals it.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using quameVik.CoreCefSharp.Extension;
using quameVik.CoreCefSharp.Interop;
using quameVik.CoreCefSharp.Json;
using quameVik.CoreCefSharp.Logger;
using quameVik.CoreCefSharp.Menu;
using quameVik.CoreCefSharp.Properties;

namespace quameVik.CoreCefSharp
{
    public partial class WebView2Control : Control
    {
        /// <summary>
        /// Width and height of the loading indicator in pixels; InitialLoadingGif also uses it to
        /// centre the indicator in the control.
        /// </summary>
        private const int LoadingGifSize = 16;
        /// <summary>
        /// Loading indicator shown while a navigation runs. It becomes null once ShowLoadingWait is
        /// set to false or the control is disposed, and every user checks for that.
        /// </summary>
        private PictureBox _picLoading;
        /// <summary>
        /// Backing field for ShowLoadingWait. The constructor creates the indicator only while this
        /// is true.
        /// </summary>
        private bool _bIsShowGif = true;

        #region Declare Fields
        /// <summary>
        /// Number of consecutive redirects OnNavigatingStarting lets through. The counter reaches
        /// 1, 2 and 3 without effect, and at 4 it exceeds this value and the redirect is cancelled.
        /// </summary>
        private const int MaxRetryCount = 3;
        /// <summary>
        /// Initial capacity of _historyPosition and _menuMethods; it is a starting size only, and
        /// nothing here caps the number of entries.
        /// </summary>
        private const int MAX_CAPACITY = 50;

        /// <summary>
        /// WinForms WebView2 child, created in InitializeWebView2 and disposed and set to null in
        /// Dispose, which is why most members test it for null first.
        /// </summary>
        internal WebView2 _webView;
        /// <summary>
        /// Set only by InitializeCoreWebView2Setting after initialization succeeds, and cleared by
        /// DisposeCoreWebEvent. Script helpers that use `?.` silently do nothing while it is null.
        /// </summary>
        internal CoreWebView2 _coreWeb;
        /// <summary>
        /// Caller-supplied cache key. InitializeWebView2Environment hashes it with Md5 to name the
        /// user data folder, so it is never used as a path directly.
        /// </summary>
        internal string _cachePath = "";

        /// <summary>
        /// Navigate reads whether this is empty to choose between setting Source directly and
        /// calling NavigateAsync. The constructor fills it, so a control built with a URL always
        /// takes the NavigateAsync path.
        /// </summary>
        private string _preInitializeStartUrl = "";
        /// <summary>
        /// Time a navigation or initialization started, used by LogContext.LogTimeDifference to log
        /// elapsed time.
        /// </summary>
        private DateTime _navdateTime;
        private bool _isDisposed;
        /// <summary>
        /// True when the current main-frame navigation starts with one of two custom schemes. A
        /// failed completion then only releases the wait handle and reports no error.
        /// </summary>
        private bool _isAirdroidProtocol;
        /// <summary>
        /// Set once InitializeCoreWebView2Setting has applied the settings to the core.
        /// </summary>
        private bool _initializedCoreWebView2;
        /// <summary>
        /// Backing field for IsWebBrowserContextMenuEnabled. CreateCustomContextMenu reads it once
        /// during initialization, so changing it later does not attach or detach the menu handler.
        /// </summary>
        private bool _enabledContextMenu;
        /// <summary>
        /// Set by Back when history exists. While it is true, navigation completion scrolls to the
        /// stored offset and OnContentLoading skips script injection. Forward, Reload and an
        /// ordinary Navigate clear it.
        /// </summary>
        private bool _scrollBack;
        /// <summary>
        /// Set by OnSendMessage when a page message mentions triggerNavigating. While it is true,
        /// Navigate leaves the history offset and _scrollBack unchanged; Back clears it.
        /// </summary>
        private bool _triggerNavigating;
        /// <summary>
        /// Guarded by _syncLock together with _isInitializing, so only one InitializeAsync gets
        /// past its entry check. It stays false after a failed attempt.
        /// </summary>
        private bool _isInitialized;
        private bool _isInitializing;
        /// <summary>
        /// Created signalled. NavigateAsync resets it and waits, and OnNavigatedCompleted sets it.
        /// Because it is auto-reset, each Set releases one waiting navigation.
        /// </summary>
        private readonly AutoResetEvent _webView2AsyncWait;
        /// <summary>
        /// Host objects exposed to script, keyed by their script name, so RemoveRemoteObject can
        /// withdraw them all on dispose.
        /// </summary>
        private readonly Dictionary<string, object> _remoteHost = new Dictionary<string, object>();

        /// <summary>
        /// Environment created by InitializeWebView2Environment; it stays null if both creation
        /// attempts fail. OnContentLoading reads its browser version and OnContextMenuRequested
        /// builds menu items from it.
        /// </summary>
        private CoreWebView2Environment _webView2Environment;
        /// <summary>
        /// Task started in InitializeWebView2. InitializeAsync awaits it before
        /// EnsureCoreWebView2Async so the core is built on this environment.
        /// </summary>
        private Task _environmentCreation;
        /// <summary>
        /// Maps a context-menu CommandId to a key/value pair from MenuObjectRepository. It is
        /// created only when the custom menu is enabled; while it is null, menu items get no method
        /// mapping.
        /// </summary>
        private Dictionary<int, KeyValuePair<string, object>> _menuMethods;
        /// <summary>
        /// Consecutive redirect count for the main frame. It is reset to 0 by any navigation that
        /// is not a redirect.
        /// </summary>
        private int _redirectCount;
        /// <summary>
        /// Lock object used only to make the InitializeAsync entry check and flag update atomic.
        /// </summary>
        private readonly object _syncLock = new object();
        /// <summary>
        /// Maps a URL to a vertical scroll offset. Navigate, Forward and Reload write 0,
        /// OnMouseDownWebView2 writes the current offset, and the two completion handlers read it
        /// when scrolling back.
        /// </summary>
        private Dictionary<string, int> _historyPosition = new(MAX_CAPACITY);
        #endregion

        #region Event 
        /// <summary>
        /// Raised at the end of OnBrowserDocumentCompleted, after the listener script has run, with
        /// the current Source (null if there is no view).
        /// </summary>
        public event EventHandler<WebBrowserDocumentCompletedEventArgs> DocumentCompleted;
        /// <summary>
        /// Raised by ClickDocument for MouseDown messages; Contents holds the source URL of the
        /// message.
        /// </summary>
        public event EventHandler<DocumentEventArgs> MouseDownDocument;
        /// <summary>
        /// Raised by ClickDocument for DragOver messages, just before DragOver, with only the type
        /// and the page coordinates.
        /// </summary>
        public event EventHandler<DocumentEventArgs> DragOverDocument;
        /// <summary>
        /// Raised from ClickDocument with a DragEventArgs built from page client coordinates. For
        /// enter and over, the data holds only the message type string.
        /// </summary>
        public event EventHandler<DragEventArgs> DragEnter;
        public event EventHandler<DragEventArgs> DragDrop;
        /// <summary>
        /// Any Effect a handler sets on these arguments is not sent back to the page.
        /// </summary>
        public event EventHandler<DragEventArgs> DragOver;
        /// <summary>
        /// When this has subscribers, OnContentLoading injects the dblclick listener on every
        /// content load. Handlers receive a DocumentEventArgs whose Contents is the clicked
        /// element's tag name.
        /// </summary>
        public event EventHandler DoubleClick;
        /// <summary>
        /// OnInitializationCompleted subscribes OnMouseDownWebView2 here when nothing else is
        /// attached, which is how mouse downs record the scroll offset.
        /// </summary>
        internal event EventHandler<DocumentEventArgs> MouseDownWebView2;
        #endregion
        /// <summary>
        /// Keeps the base flag and the WebView2 external-drop flag in step. Either flag being true
        /// makes OnContentLoading inject the drag listeners.
        /// </summary>
        public override bool AllowDrop
        {
            get => base.AllowDrop;
            set
            {
                base.AllowDrop = value;
                AllowWebBrowserDrop = value;
            }
        }

        /// <summary>
        /// When true, each content load injects a mousedown listener whose messages raise
        /// MouseDownDocument and record the scroll offset.
        /// </summary>
        public bool AllowMouseDown { get; set; } = false;

        /// <summary>
        /// Builds one script from the enabled features, runs it, then raises DocumentCompleted. It
        /// is called from OnContentLoading without awaiting, so that handler returns before the
        /// script runs.
        /// </summary>
        internal async void OnBrowserDocumentCompleted()
        {
            var script = string.Empty;
            if (AllowMouseDown)
            {
                // The listener cancels the page's default mouse-down handling and posts the type
                // and client coordinates as a web message.
                script = @"(function() {
                document.addEventListener('mousedown', event => {              
                    event.preventDefault();
                    window.chrome.webview.postMessage({
                        type: 'MouseDown',
                        x: event.clientX,
                        y: event.clientY
                    }, {passive: true});                    
                })})();";
            }

            // The drag script is appended to the mouse script so both run in a single
            // ExecuteScriptAsync call.
            if (AllowDrop || AllowWebBrowserDrop)
            {
                // Calling preventDefault on dragenter and dragover lets the page accept a drop.
                // The drop message carries only File.name values, because the page does not see
                // full paths.
                script += @"(function() {
                document.addEventListener('dragenter', event => {
                    event.preventDefault();
                     window.chrome.webview.postMessage({
                        type: 'DragEnter',
                        x: event.clientX,
                        y: event.clientY
                    });
                });

                document.addEventListener('dragover', event => {
                    event.preventDefault();
                    window.chrome.webview.postMessage({
                        type: 'DragOver',
                        x: event.clientX,
                        y: event.clientY
                    });
                });

                document.addEventListener('drop', event => {
                    event.preventDefault();
                    var files = event.dataTransfer.files;  
                    var fileList = [];
                    for (var i = 0; i < files.length; i++) {
                        fileList.push(files[i].name);
                    }
                    window.chrome.webview.postMessage({
                        type: 'DragDrop',
                        x: event.clientX,
                        y: event.clientY,
                        FileList: fileList
                    });
                })})();";
            }

            // Skips the script call entirely when no feature is enabled.
            if (!script.IsEmpty())
            {
                await _coreWeb.ExecuteScriptAsync(script);
            }

            DocumentCompleted?.Invoke(this, new WebBrowserDocumentCompletedEventArgs(_webView?.Source));
        }

        /// <summary>
        /// Parses a JSON message posted by the injected scripts and raises the matching event by
        /// its type. Messages that are empty, not JSON or have no type are dropped, and any
        /// exception is swallowed.
        /// </summary>
        internal void ClickDocument(string source, string msg)
        {
            if (msg.IsEmpty()) return;
            try
            {
                var jmsg = JsonParser.ParseString(msg);
                if (jmsg != null)
                {
                    var type = jmsg.ConvertJsonString("type");
                    if (type.IsEmpty()) return;
                    // The coordinates are page client coordinates, not control or screen
                    // coordinates.
                    jmsg.ConvertJsonValue<int>("x", out int x);
                    jmsg.ConvertJsonValue<int>("y", out int y);
                    if (type.EqualsIgnoreCase("MouseDown"))
                    {
                        LogContext.Log("MouseDown:" + msg, nameof(ClickDocument));

                        // Contents carries the source URL, which OnMouseDownWebView2 uses as the
                        // history key.
                        var de = new DocumentEventArgs() { EventType = type, X = x, Y = y, Contents = source };

                        // The public event is raised first, then the internal handler that records
                        // the scroll offset.
                        MouseDownDocument?.Invoke(this, de);

                        MouseDownWebView2?.Invoke(this, de);

                        return;
                    }

                    if (type.EqualsIgnoreCase("DragEnter") || type.EqualsIgnoreCase("DragOver"))
                    {
                        // Enter and over messages carry no files, so the FileDrop slot holds the
                        // message type string instead of file names.
                        var data = new DataObject(DataFormats.FileDrop, type);
                        // Key state is 0, allowed effects are Copy, Move and Link, and the current
                        // effect starts as None.
                        var drag = new DragEventArgs(data, 0, x, y,
                            DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link,
                            DragDropEffects.None);

                        if (type.EqualsIgnoreCase("DragEnter"))
                        {
                            if (IsDebugLog) LogContext.Log("DragEnter:" + msg, nameof(ClickDocument));
                            DragEnter?.Invoke(this, drag);
                        }
                        else if (type.EqualsIgnoreCase("DragOver"))
                        {
                            var de = new DocumentEventArgs() { EventType = type, X = x, Y = y };
                            DragOverDocument?.Invoke(this, de);
                            DragOver?.Invoke(this, drag);
                        }
                    }
                    else if (type.EqualsIgnoreCase("DragDrop"))
                    {
                        if (IsDebugLog) LogContext.Log("DragDrop:" + msg, nameof(ClickDocument));
                        // Each FileList entry is cast to JsonString in the loop, so a non-string
                        // entry throws and the outer catch drops the whole message.
                        jmsg.ConvertJsonValue<JsonArray>("FileList", out JsonArray fileList);
                        var fileNames = new List<string>();
                        foreach (JsonString file in fileList)
                        {
                            fileNames.Add(file.Value);
                        }

                        // The FileDrop data holds bare file names from the page, not full paths.
                        var data = new DataObject(DataFormats.FileDrop, fileNames.ToArray());
                        var drag = new DragEventArgs(data, 0, x, y,
                            DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link,
                            DragDropEffects.None);
                        DragDrop?.Invoke(this, drag);
                    }
                    else if (type.EqualsIgnoreCase("DoubleClick"))
                    {
                        // The element value is the tagName the dblclick script reports, for
                        // example "IMG".
                        var info = jmsg.ConvertJsonString("element");
                        var de = new DocumentEventArgs() { EventType = type, X = x, Y = y, Contents = info };

                        DoubleClick?.Invoke(this, de);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Records the page's current vertical scroll offset under the message's source URL so Back
        /// can restore it. When scrollY is 0 or less, it stores scrollHeight plus the click Y
        /// instead. For example, at the top of a 2400-pixel document with a click at y=120, it
        /// stores 2520.
        /// </summary>
        private void OnMouseDownWebView2(object sender, DocumentEventArgs e)
        {
            // Takes the maximum of the body and root metrics so the height covers whichever
            // element actually scrolls.
            var script = @"(function() {
                                var body = document.body;
                                var html = document.documentElement;
                                var width = Math.max(body.scrollWidth, body.offsetWidth, html.clientWidth, html.scrollWidth, html.offsetWidth);
                                var height = Math.max(body.scrollHeight, body.offsetHeight, html.clientHeight, html.scrollHeight, html.offsetHeight);
                                return {
                                    scrollX: window.scrollX, 
                                    scrollY: window.scrollY,
                                    scrollWidth: width,
                                    scrollHeight: height
                                };
                            })();";
            // Runs as a local async void so the event handler returns immediately; the result
            // arrives later.
            SaveScrollPosition();

            async void SaveScrollPosition()
            {
                try
                {
                    // ExecuteScriptAsync returns the script's return value as JSON text, which is
                    // parsed next.
                    var result = await _coreWeb?.ExecuteScriptAsync(script);

                    var msg = JsonParser.ParseString(result);
                    if (msg != null)
                    {
                        msg.ConvertJsonValue<int>("scrollY", out int scrollY);
                        if (scrollY <= 0)
                        {
                            msg.ConvertJsonValue<int>("scrollHeight", out scrollY);
                            scrollY = scrollY + e.Y;
                        }

                        // Stored only when the event carries a source; this overwrites any value
                        // Navigate wrote for that URL.
                        if (e.Contents != null) _historyPosition?.AddValue(e.Contents.ToString(), scrollY);
                        LogContext.Log(
                            $@"Internal Result:{result}, ({e.X}, {e.Y}), ScrollPosition={scrollY}",
                            "InternalExecuteScript");
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Adds a dblclick listener that posts the type, client coordinates and target tag name.
        /// OnContentLoading calls it on each content load when DoubleClick has subscribers.
        /// </summary>
        internal async void InjectJsDoubleClickEvent()
        {
            const string script = @"(function() {
                document.addEventListener('dblclick', function(event) {
                    window.chrome.webview.postMessage({
                        type: 'DoubleClick',
                        x: event.clientX,
                        y: event.clientY,
                        element: event.target.tagName
                    });
                })})();";

            await _coreWeb.ExecuteScriptAsync(script);
        }

        #region JavaScript Extension
        /// <summary>
        /// Raised by ExecuteHtmlBody with the unquoted string result of the Get* element helpers.
        /// </summary>
        public event EventHandler<string> GotDocumentElement;

        /// <summary>
        /// Runs a script and strips the surrounding JSON quotes from its result before raising
        /// GotDocumentElement. For example, "\"abc\"" becomes abc: TrimStart gives abc", the last
        /// quote is at index 3, and Substring keeps abc. Escape sequences inside the string are not
        /// decoded.
        /// </summary>
        private async void ExecuteHtmlBody(string script)
        {
            var result = _coreWeb == null ? null : await _coreWeb.ExecuteScriptAsync(script);

            if (!result.IsEmpty())
            {
                try
                {
                    result = result.TrimStart('\"');
                    var idx = result.LastIndexOf('\"');
                    // The idx > 0 check leaves a result alone when no closing quote remains, such
                    // as an empty string after trimming.
                    if (idx > 0) result = result.Substring(0, idx);
                }
                catch
                {
                }

                GotDocumentElement?.Invoke(this, result);
            }
        }

        /// <summary>
        ///     根据Class获取指定元素value值
        /// </summary>
        /// <param name="tag">元素ClassName</param>
        public void GetInputElemByClassName(string tag)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    // JavaScriptStringEncode escapes the class name so it stays inside the quoted
                    // literal. Only the first matching element is read, and the script returns an
                    // empty string when nothing matches.
                    var script = "(function(){ var elm = document.getElementsByClassName('" + HttpUtility.JavaScriptStringEncode(tag) +
                                 "');if (elm.length) { return elm[0].value;}; return '';})()";
                    ExecuteHtmlBody(script);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     根据TagName获取第一个input元素value值
        /// </summary>
        public void GetInputElemByTagName()
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    // Reads the value of the first input element in the whole document, whatever
                    // its type.
                    var script = "(function(){ var elm = document.getElementsByTagName('input');if (elm.length) { return elm[0].value;}; return '';})()";
                    ExecuteHtmlBody(script);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     根据Class获取指定元素innerText值
        /// </summary>
        /// <param name="tag">元素ClassName</param>
        public void GetElemInnerTextByClassName(string tag)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    // Same lookup as GetInputElemByClassName, but returns innerText instead of
                    // value.
                    var script = "(function(){ var elm = document.getElementsByClassName('" + HttpUtility.JavaScriptStringEncode(tag) +
                                 "');if (elm.length) { return elm[0].innerText;}; return '';})()";
                    ExecuteHtmlBody(script);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     根据输入框TagName设置value值
        /// </summary>
        public void SetInputElemByTagName(string value)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    // Writes the escaped value into the first input element. The call is not
                    // awaited and raises no event.
                    var script = "(function(){ var elm = document.getElementsByTagName('input'); if (elm.length) { elm[0].value = '" + HttpUtility.JavaScriptStringEncode(value) + "'; };})()";
                    _coreWeb?.ExecuteScriptAsync(script);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     根据ClassName设置input元素的value值
        /// </summary>
        /// <param name="tag">元素ClassName</param>
        /// <param name="value">需要填充的值</param>
        public void SetInputElemByClassName(string tag, string value)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    // Both the class name and the value are escaped. Only the first element with
                    // that class changes, and nothing happens when none match.
                    var script = "(function(){ var elm = document.getElementsByClassName('" + HttpUtility.JavaScriptStringEncode(tag) +
                                 "'); if (elm.length) { elm[0].value = '" + HttpUtility.JavaScriptStringEncode(value) + "'; };})()";
                    _coreWeb?.ExecuteScriptAsync(script);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     根据ClassName设置输入框的innerText的值
        /// </summary>
        /// <param name="tag">元素ClassName</param>
        /// <param name="value">需要填充的值</param>
        public void SetElemInnerTextByClassName(string tag, string value)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    // Sets innerText, which replaces the element's children with plain text.
                    var script = "(function(){ var elm = document.getElementsByClassName('" + HttpUtility.JavaScriptStringEncode(tag) +
                                 "'); if (elm.length) { elm[0].innerText = '" + HttpUtility.JavaScriptStringEncode(value) + "'; };})()";
                    _coreWeb?.ExecuteScriptAsync(script);
                }
            }
            catch
            {
            }
        }
        #endregion
        /// <summary>
        /// Builds the hidden loading picture, centred on the control's size at construction time.
        /// OnSizeChanged re-centres it later.
        /// </summary>
        private void InitialLoadingGif()
        {
            try
            {
                _picLoading = new PictureBox();
                ((ISupportInitialize)_picLoading).BeginInit();

                _picLoading.BackgroundImageLayout = ImageLayout.Stretch;
                // The picture box shows the embedded loading_16 image at a fixed 16x16 size.
                _picLoading.Image = Resources.loading_16;
                _picLoading.Size = new Size(LoadingGifSize, LoadingGifSize);
                _picLoading.Location = new Point((Width - LoadingGifSize) / 2, (Height - LoadingGifSize) / 2);
                _picLoading.TabStop = false;
                _picLoading.Name = "Loading_Picture";
                _picLoading.TabIndex = 1;
                // Starts hidden; SendImageToBackOrFront shows it when a navigation starts.
                _picLoading.Visible = false;
                _picLoading.BackColor = Color.White;

                ((ISupportInitialize)_picLoading).EndInit();
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InitialLoadingGif));
            }
        }

        /// <summary>
        /// Adds the loading picture and the WebView2 to this control. CreateControl forces handle
        /// creation so InvokeOnUiThreadIfRequired has a handle to marshal through. Exceptions are
        /// logged.
        /// </summary>
        private void AddControl()
        {
            try
            {
                ((ISupportInitialize)_webView).BeginInit();
                SuspendLayout();

                CreateControl();

                this.InvokeOnUiThreadIfRequired(() =>
                {
                    // The picture is added before the view, giving it a lower index and placing it
                    // above the view in z-order.
                    if (_picLoading != null)
                        Controls.Add(_picLoading);
                    Controls.Add(_webView);
                });

                ((ISupportInitialize)_webView).EndInit();
                // Passing false resumes layout without forcing an immediate layout pass.
                ResumeLayout(false);

                LogContext.Log("Adding WebView2 to parent container", nameof(AddControl));
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(AddControl));
            }
        }

        /// <summary>
        /// Shows the indicator on top (true) or hides it behind the view (false). When hiding with
        /// AllowEmbedLoading off, it also sets ShowLoadingWait to false, which disposes the
        /// indicator, so by default it appears only until the first page finishes.
        /// </summary>
        private void SendImageToBackOrFront(bool bIsFront)
        {
            if (_bIsShowGif && _picLoading != null)
            {
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    if (bIsFront)
                        _picLoading?.BringToFront();
                    else
                        _picLoading?.SendToBack();
                    _picLoading.Visible = bIsFront;
                });

                // This runs on the calling thread, outside the marshalled block above.
                if (!bIsFront && !AllowEmbedLoading)
                {
                    ShowLoadingWait = false;
                }
            }
        }

        /// <summary>
        /// When logging is not disabled, gets a window handle from
        /// NativeMethods.GetEdgeWebView2ForegroundWindow and hides it; ShowWindow command 0 is
        /// SW_HIDE.
        /// </summary>
        private void HideMsEdgeWebView2ExeWindows()
        {
            if (CefSharpSetting.Logseverity != CefLogSeverity.Disable)
            {
                var hWnd = NativeMethods.GetEdgeWebView2ForegroundWindow();
                if (hWnd != IntPtr.Zero)
                {
                    NativeMethods.ShowWindow(hWnd, 0);
                }
            }
        }

        /// <summary>
        /// Sets _scrollBack from CanGoBack so the next completion scrolls to the saved offset, then
        /// clears _triggerNavigating whether or not it went back.
        /// </summary>
        public void Back()
        {
            _scrollBack = (bool)_webView?.CanGoBack;
            if (_scrollBack)
            {
                _webView?.GoBack();
            }

            _triggerNavigating = false;
        }

        /// <summary>
        /// Turns off scroll restore and resets the current URL's saved offset to 0 before moving
        /// forward.
        /// </summary>
        public void Forward()
        {
            _scrollBack = false;

            _historyPosition?.AddValue(_webView?.Source?.AbsoluteUri, 0);
            if ((bool)_webView?.CanGoForward)
            {
                _webView?.GoForward();
            }
        }

        /// <summary>
        /// Cleans the script text with CleanJsonForParsing and starts it on the view's thread
        /// through Invoke. The script is not awaited, so this returns before it finishes;
        /// exceptions are logged.
        /// </summary>
        public void InvokeScript(string script)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    var javaString = script.CleanJsonForParsing();
                    _webView.Invoke(new MethodInvoker(() => { _coreWeb?.ExecuteScriptAsync(javaString); }));
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InvokeScript));
            }
        }
        /// <summary>
        /// Passes the method name and arguments to _webView.ExecuteScriptAsync on the view's
        /// thread, without awaiting the result.
        /// </summary>
        public void InvokeScript(string method, params object[] args)
        {
            try
            {
                if (_webView != null && !_webView.IsDisposed)
                {
                    _webView.Invoke(new MethodInvoker(() =>
                    {
                        _webView.ExecuteScriptAsync(method, args);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InvokeScript));
            }        
        }

        /// <summary>
        /// Resets the saved offset for the current URL to 0 and turns off scroll restore before
        /// reloading.
        /// </summary>
        public void Reload()
        {
            _scrollBack = false;

            _historyPosition?.AddValue(_webView?.Source?.AbsoluteUri, 0);
            _coreWeb?.Reload();
        }

        public void Stop()
        {
            _coreWeb?.Stop();
        }

        /// <summary>
        /// Starts initialization only while there is no core; InitializeAsync's own guard handles
        /// overlapping calls. It is called without awaiting.
        /// </summary>
        private async void InitialAsyncWebView2(string url)
        {
            if (_coreWeb == null)
            {
                LogContext.Log("Initializing CoreWebView2... Url:" + url, nameof(InitialAsyncWebView2));

                await InitializeAsync(url);
            }
        }

        /// <summary>
        /// Navigates to a URL. It requires global initialization and a non-empty URL. Unless a page
        /// message set _triggerNavigating, it writes offset 0 for the URL and turns off scroll
        /// restore. The first URL seen is applied by setting Source; later ones go through
        /// NavigateAsync, which waits for completion.
        /// </summary>
        public async void Navigate(string url)
        {
            if (!CefSharpSetting.IsInitialized) return;
            if (url.IsEmpty()) return;

            if (!_triggerNavigating)
            {
                // The key written here is the URL as passed in, before FormatUrl changes it.
                _historyPosition?.AddValue(url, 0);

                _scrollBack = false;
            }

            url = url.FormatUrl();

            // Not awaited, so the Source or NavigateAsync step below can run before the core
            // exists. NavigateAsync then releases its own wait at once.
            InitialAsyncWebView2(url);

            if (_preInitializeStartUrl.IsEmpty())
            {
                _preInitializeStartUrl = url;
                if (_webView != null)
                    _webView.Source = new Uri(url);
            }
            else
            {
                await NavigateAsync(url);
            }
        }

        /// <summary>
        /// Smoothly scrolls the page to pt.Y; X is ignored and 0 means nothing to do. For pt.Y=850
        /// the script is window.scrollTo({top: 850, behavior: 'smooth'});.
        /// </summary>
        public void ScrollTo(Point pt)
        {
            if (pt.Y == 0) return;

            var script = "window.scrollTo({top: " + string.Format("{0}, ", pt.Y) + "behavior: 'smooth'});";
            LogContext.Log("Scroll:" + script, nameof(ScrollTo));
            try
            {
                // The try only covers work done before the first await inside ExecuteScroll.
                ExecuteScroll();
            }
            catch
            {
            }

            async void ExecuteScroll()
            {
                if (_coreWeb != null) await _coreWeb.ExecuteScriptAsync(script);
            }
        }

        /// <summary>
        /// Opens the browser's task manager window when the core exists.
        /// </summary>
        public void OpenTaskManagerWindow()
        {
            _coreWeb?.OpenTaskManagerWindow();
        }

        /// <summary>
        /// Clears every profile browsing-data kind whose timestamps fall between the two times; it
        /// does nothing when there is no core.
        /// </summary>
        public async void ClearWebView2(DateTime startTime, DateTime endTime)
        {
            var dataKinds = CoreWebView2BrowsingDataKinds.AllProfile;

            if (_coreWeb != null) await _coreWeb.Profile.ClearBrowsingDataAsync(dataKinds, startTime, endTime);
        }




        public bool AllowDownloading { get; set; } = false;

        /// <summary>
        /// Reads false and ignores writes while there is no WebView2, so a value set before
        /// construction finishes is lost.
        /// </summary>
        public virtual bool AllowWebBrowserDrop
        {
            get => _webView != null && _webView.AllowExternalDrop;
            set
            {
                if (_webView != null) _webView.AllowExternalDrop = value;
            }
        }

        /// <summary>
        /// Changing this after construction does not move the user data folder, because
        /// InitializeWebView2 computes the folder name from _cachePath when it starts.
        /// </summary>
        public string CachePath { get => _cachePath; set => _cachePath = value; }

        /// <summary>
        /// Declared with new, so the WebView2 is resized only when callers use this type;
        /// base-class callers just resize this control.
        /// </summary>
        public new int Width
        {
            get => base.Width;
            set
            {
                base.Width = value;
                if (_webView != null) _webView.Width = value;
            }
        }

        public new int Height
        {
            get => base.Height;
            set
            {
                base.Height = value;
                if (_webView != null) _webView.Height = value;
            }
        }

        /// <summary>
        /// Also applied to the WebView2 once it exists; the constructor sets white after creating
        /// the view so the colour reaches it.
        /// </summary>
        public override Color BackColor
        {
            get => base.BackColor;
            set
            {
                base.BackColor = value;
                if (_webView != null) _webView.BackColor = value;
            }
        }

        public override Color ForeColor
        {
            get => base.ForeColor;
            set
            {
                base.ForeColor = value;
                if (_webView != null) _webView.ForeColor = value;
            }
        }

        /// <summary>
        /// Reports 1 and ignores writes when there is no view.
        /// </summary>
        public float ZoomFactor
        {
            get => _webView != null ? (float)_webView.ZoomFactor : 1;
            set
            {
                if (_webView != null)
                    _webView.ZoomFactor = value;
            }
        }

        /// <summary>
        /// False until the core exists.
        /// </summary>
        public bool CanGoBack => _webView?.CoreWebView2?.CanGoBack == true;

        public bool CanGoForward => _webView?.CoreWebView2?.CanGoForward == true;

        /// <summary>
        /// Set to true by OnNavigatingStarting when it cancels a navigation to the first custom
        /// scheme; nothing in this control sets it back.
        /// </summary>
        [DefaultValue(false)] public bool Cancel { get; set; } = false;

        /// <summary>
        /// Turns on extra logging. It is read when core events are wired, so it must be set before
        /// initialization to register the resource-request filter.
        /// </summary>
        [DefaultValue(false)] public bool IsDebugLog { get; set; } = false;

        /// <summary>
        /// Set once by InitializeAsync to the initial URL; later navigations do not update it.
        /// </summary>
        public string Url { get; private set; }

        #region Context Menu
        /// <summary>
        /// Applied to AreDefaultContextMenusEnabled during initialization; enabling the custom menu
        /// turns it off.
        /// </summary>
        [DefaultValue(false)] public bool EnableDefaultContextMenu { get; set; } = false;

        /// <summary>
        /// Enables the custom context menu built from ContextMenuStrip. Turning it on forces
        /// EnableDefaultContextMenu off, and it only takes effect if set before initialization.
        /// </summary>
        [DefaultValue(false)]
        public bool IsWebBrowserContextMenuEnabled
        {
            get => _enabledContextMenu;
            set
            {
                if (value)
                    EnableDefaultContextMenu = false;

                _enabledContextMenu = value;
            }
        }
        /// <summary>
        /// Applied to AreBrowserAcceleratorKeysEnabled during initialization, ORed with the global
        /// debug flag.
        /// </summary>
        [DefaultValue(true)] public bool WebBrowserShortcutsEnabled { get; set; } = true;

        /// <summary>
        /// Supplies MenuMethods and TryCallMethodAsync for custom menu items. Dispose unregisters
        /// its RegisterMenuName.
        /// </summary>
        public IMenuObjectRepository MenuObjectRepository { get; set; }

        #endregion

        /// <summary>
        /// When false, OnSizeChanged does nothing, not even calling the base handler.
        /// </summary>
        [DefaultValue(true)] public bool IsResized { get; set; } = true;

        /// <summary>
        /// When true, OnSizeChanged no longer resizes the parent to match this control.
        /// </summary>
        public bool KeepParentSize { get; set; } = false;

        /// <summary>
        /// Subtracted from the parent or grandparent size in OnSizeChanged. For example, a
        /// grandparent of 800x600 with BodySize 0x40 gives 800x560.
        /// </summary>
        public Size BodySize { get; set; } = Size.Empty;

        public new object Tag
        {
            get => base.Tag;
            set => base.Tag = value;
        }

        /// <summary>
        /// Applied on the UI thread to the view, this control and the parent, unless the parent is
        /// a Form.
        /// </summary>
        public new bool Visible
        {
            get => base.Visible;
            set
            {
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    if (_webView != null) _webView.Visible = value;
                    base.Visible = value;
                    if (Parent != null && !(Parent is Form)) Parent.Visible = value;
                });
            }
        }

        /// <summary>
        /// The constructor keeps this 100x100 default unless both the requested width and height
        /// are strictly larger.
        /// </summary>
        protected override Size DefaultSize => new Size(100, 100);

        [DefaultValue(false)] public bool UsedGoogleAnalytics { get; set; }

        public List<string> ResourcesToPreload { get; set; }

        /// <summary>
        /// Setting false removes and disposes the indicator for good; setting true afterwards only
        /// stores the flag, because the picture no longer exists. The getter is private.
        /// </summary>
        [DefaultValue(true)]
        public bool ShowLoadingWait
        {
            private get => _bIsShowGif;
            set
            {
                _bIsShowGif = value;
                if (_picLoading != null)
                {
                    if (_bIsShowGif)
                        this.InvokeOnUiThreadIfRequired(() => { _picLoading.Visible = value; });
                    else
                    {
                        Controls.Remove(_picLoading);
                        _picLoading.Dispose();
                        _picLoading = null;
                    }
                }
            }
        }

        /// <summary>
        /// When true, the indicator survives the first load and is also shown on each incoming web
        /// message.
        /// </summary>
        [DefaultValue(false)] public bool AllowEmbedLoading { get; set; } = false;

        public bool ScrollBarsEnabled { get; set; } = true;

        /// <summary>
        /// Forwards to the global CefSharpSetting, so it affects every control that reads that
        /// setting.
        /// </summary>
        [DefaultValue(false)]
        public bool InnerFormatJson
        {
            get => CefSharpSetting.InnerFormatJson;
            set => CefSharpSetting.InnerFormatJson = value;
        }

        #region Event

        /// <summary>
        /// Raised by OnSendMessage with either the raw custom-scheme URL or the JSON built from it.
        /// </summary>
        public event BaseBrowserUserControl.NewMessageHandler NewMessage;

        /// <summary>
        /// Raised after a successful main-frame navigation, with the final URL and the HTTP status
        /// code.
        /// </summary>
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        public event EventHandler<WebNavigatingEventArgs> Navigating;

        /// <summary>
        /// Raised for failed main-frame navigations, except those using the custom schemes.
        /// </summary>
        public event EventHandler<LoadErrorEventArgs> NavigateError;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        /// <summary>
        /// Receives 0.1 when a navigation starts and 1 at content loading, DOM loaded and
        /// successful completion.
        /// </summary>
        public event BaseBrowserUserControl.WebBrowserProgressHandler ChangedProgress;

        /// <summary>
        /// Raised after each successful main-frame navigation with null event arguments.
        /// </summary>
        public event EventHandler OnDocumentAvailableMainFrame;

        /// <summary>
        /// Raised when InitializeAsync throws.
        /// </summary>
        public event EventHandler<UncaughtEventArgs> UncaughtError;

        #endregion


        #region CTOR
        /// <summary>
        /// Returns at once, leaving an empty control, if the global setting is not initialized. It
        /// then sets styles and size, creates the view and starts the environment, builds the
        /// indicator, applies colour, and adds the children. InitializeWebView2 is async void, so
        /// construction continues past its first await. Exceptions are logged.
        /// </summary>
        internal WebView2Control(string url, int width, int height, string cachePath)
        {
            try
            {
                if (!CefSharpSetting.IsInitialized)
                    return;

                LogContext.Log("WebView2Control Constructor", "ctor");
                // Created signalled; NavigateAsync resets it before each wait.
                _webView2AsyncWait = new AutoResetEvent(true);

                _preInitializeStartUrl = url;
                _isDisposed = false;

                SetStyle(
                    ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.OptimizedDoubleBuffer, true);

                UpdateStyles();

                Location = new Point(0, 0);
                // For example, a width of 100 is not strictly greater than the 100-pixel default,
                // so the default size is kept.
                if (width > DefaultSize.Width && height > DefaultSize.Height)
                    Size = new Size(width, height);
                Name = nameof(WebView2Control);
                Tag = null;
                DoubleBuffered = true;
                // Set before the view exists, so only the base flag changes here.
                AllowDrop = false;
                Visible = true;
                Dock = DockStyle.Fill;

                InitializeWebView2(url, cachePath);

                if (_bIsShowGif)
                    InitialLoadingGif();

                // Set after InitializeWebView2 so the BackColor override also pushes white to the
                // new view.
                BackColor = Color.White;

                AddControl();
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(WebView2Control));
            }
        }
        #endregion

        #region WebView2 Methods
        #region CoreWebView2Environment
        /// <summary>
        /// Only logs why the browser process exited and its process id; it does not recreate
        /// anything.
        /// </summary>
        private void OnEnvironmentBrowserProcessExited(object sender, CoreWebView2BrowserProcessExitedEventArgs e)
        {
            LogContext.Log(
                string.Format("BrowserProcessExitKind={0}, BrowserProcessId={1}", e.BrowserProcessExitKind,
                    e.BrowserProcessId), nameof(OnEnvironmentBrowserProcessExited));
        }
        #endregion

        /// <summary>
        /// Ctrl+A, C, V and X stay unhandled. Every other Ctrl or Alt combination is marked
        /// handled, and any other key is marked handled unless it is F12.
        /// </summary>
        private void OnWebViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                if (e.KeyCode == Keys.A || e.KeyCode == Keys.C || e.KeyCode == Keys.V || e.KeyCode == Keys.X)
                {
                    e.Handled = false;
                }
                else
                    e.Handled = true;
            }
            else if (e.Alt)
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = e.KeyCode != Keys.F12;
            }
        }

        #region WebView2 Events

        /// <summary>
        /// On success, applies settings (which sets _coreWeb), exposes the binding object as
        /// TBWebView, unsubscribes itself so it runs once, and attaches the scroll recorder.
        /// Settings must come first because AddRemoteObject uses _coreWeb. Failures are only
        /// logged.
        /// </summary>
        private void OnInitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                InitializeCoreWebView2Setting();

                AddRemoteObject("TBWebView", new BindingJsObject(this) { Name = "TBWebViewBindingJavaScript" });

                _webView.CoreWebView2InitializationCompleted -= OnInitializationCompleted;

                if (MouseDownWebView2 == null) MouseDownWebView2 += OnMouseDownWebView2;
            }
            else
            {
                LogContext.Log(
                    $"WebView2 creation failed with exception:{e.InitializationException}",
                    nameof(OnInitializationCompleted));
            }
        }

        /// <summary>
        /// Main-frame navigation start. The first custom scheme is cancelled and flags Cancel.
        /// Redirects beyond MaxRetryCount are cancelled. Otherwise it shows the indicator, reports
        /// progress 0.1 and the loading state, notes whether another custom scheme is used, and
        /// raises Navigating unless the URI is empty, about:blank or javascript:void(0);.
        /// </summary>
        private void OnNavigatingStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            _navdateTime = DateTime.Now;
            if (e.Uri.StartsWithIgnoreCase("welmero://"))
            {
                e.Cancel = true;
                Cancel = true;
            }
            else
            {
                if (e.IsRedirected)
                {
                    _redirectCount += 1;
                    if (_redirectCount > MaxRetryCount) e.Cancel = true;
                    // Allowed redirects also return here, so they report no progress, loading
                    // state or Navigating event.
                    return;
                }

                _redirectCount = 0;
                SendImageToBackOrFront(true);

                var view = (WebView2)sender;

                OnChangedProgress(0.1);
                OnLoadingStateChanged(new LoadingStateChangedEventArgs(view.CanGoBack, view.CanGoForward, true));

                _isAirdroidProtocol = e.Uri.StartsWithIgnoreCase("airdroid://") || e.Uri.StartsWithIgnoreCase("weixin://");

                if (!e.Uri.IsEmpty() && !e.Uri.EqualsIgnoreCase("about:blank") && !e.Uri.EqualsIgnoreCase("javascript:void(0);"))
                {
                    OnNavigating(new WebNavigatingEventArgs(e.Uri, view.CanGoBack, view.CanGoForward));
                }
            }

            var sb = new StringBuilder();
            sb.Append("Control Name:" + Name + "==>").Append("Navigating: Uri=" + e.Uri + ", ")
                .Append($"NavigationId={e.NavigationId}, ").Append($"IsRedirected={e.IsRedirected}, ")
                .Append($"IsUserInitiated={e.IsUserInitiated}");
            LogContext.Log($"{sb}", nameof(OnNavigatingStarting));
        }

        /// <summary>
        /// Main-frame completion. It hides the indicator and looks up the saved offset for the
        /// final URL. On success it raises progress, loading state, document-available and
        /// Navigated, and restores the scroll when going back. On failure it maps the WebView2
        /// status to a CefErrorCode and raises NavigateError. It ends by releasing a waiting
        /// NavigateAsync.
        /// </summary>
        private void OnNavigatedCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            SendImageToBackOrFront(false);

            var view = (WebView2)sender;
            var url = view.Source.AbsoluteUri;

            var scrollPosition = _historyPosition.GetValue(url);
            var sb = new StringBuilder();
            sb.Append("Control Name:" + Name + "==>").Append("Navigated: Uri=" + url + ", ")
                .Append($"NavigationId={e.NavigationId}, ").Append($"Scroll Position={scrollPosition}, ")
                .Append($"Scroll Back={_scrollBack}");
            LogContext.Log($"{sb}", nameof(OnNavigatedCompleted));
            if (e.IsSuccess)
            {
                OnChangedProgress(1f);
                OnLoadingStateChanged(new LoadingStateChangedEventArgs(view.CanGoBack, view.CanGoForward, false));

                OnDocumentAvailable(sender, null);
                OnNavigated(new WebNavigatedEventArgs(view.Source.AbsoluteUri, view.CanGoBack, view.CanGoForward,
                    e.HttpStatusCode));
                // ScrollTo ignores offset 0, so URLs saved at 0 do not scroll.
                if (_scrollBack) ScrollTo(new Point(0, scrollPosition));
            }
            else
            {
                if (_isAirdroidProtocol)
                {
                    // This early return skips the Set at the end of the method, so it must signal
                    // here or NavigateAsync would stay blocked.
                    _webView2AsyncWait?.Set();
                    return;
                }
                var errorCode = CefErrorCode.None;
                var errorText = "None";
                // Statuses not listed below keep errorCode None and the text "None".
                switch (e.WebErrorStatus)
                {
                    case CoreWebView2WebErrorStatus.Unknown:
                        errorCode = CefErrorCode.None;
                        errorText = "Indicates that an unknown error occurred.";
                        break;
                    case CoreWebView2WebErrorStatus.CannotConnect:
                        errorCode = CefErrorCode.ConnectionFailed;
                        errorText = "Indicates that a connection to the destination was not established.";
                        break;
                    case CoreWebView2WebErrorStatus.ConnectionAborted:
                        errorCode = CefErrorCode.ConnectionAborted;
                        errorText = "A connection timed out as a result of not receiving an ACK for data send";
                        break;
                    case CoreWebView2WebErrorStatus.Disconnected:
                        errorCode = CefErrorCode.InternetDisconnected;
                        errorText = "The Internet connection has been lost";
                        break;
                    case CoreWebView2WebErrorStatus.ConnectionReset:
                        errorCode = CefErrorCode.ConnectionReset;
                        errorText = "A connection was reset";
                        break;
                    case CoreWebView2WebErrorStatus.ServerUnreachable:
                        errorCode = CefErrorCode.AddressUnreachable;
                        errorText = "The IP address is unreachable";
                        break;
                    case CoreWebView2WebErrorStatus.Timeout:
                        errorCode = CefErrorCode.TimedOut;
                        errorText = "Indicates that the connection has timed out.";
                        break;
                    case CoreWebView2WebErrorStatus.UnexpectedError:
                        errorCode = CefErrorCode.Unexpected;
                        errorText = "Indicates that an unexpected error occurred.";
                        break;
                    case CoreWebView2WebErrorStatus.RedirectFailed:
                        errorCode = CefErrorCode.InvalidRedirect;
                        errorText = "Indicates that the request redirect failed.";
                        break;
                }

                OnNavigateError(new LoadErrorEventArgs(errorCode, errorText, view.Source.OriginalString));
                LogContext.Log(
                    "Control Name:" + Name + "==>Navigated Original Url: " + view.Source.OriginalString +
                    ", ErrorText: " + errorText, nameof(OnNavigateError));
            }

            LogContext.LogTimeDifference(_navdateTime,
                $"Control Name:{Name}'s, NavigationId={e.NavigationId} OnNavigatedCompleted");
            // Releases one worker blocked in NavigateAsync.
            _webView2AsyncWait?.Set();
        }

        /// <summary>
        /// Uses sub-frame navigations as a message channel. Two custom schemes forward the raw URL
        /// through OnSendMessage. A third scheme is parsed into a JSON object holding the path as
        /// "action" plus the query pairs. Any other about:blank frame navigation is cancelled.
        /// </summary>
        private void OnFrameNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            var url = e.Uri;
            if (url.IsEmpty()) return;

            if (url.StartsWithIgnoreCase("welmero://") || url.StartsWithIgnoreCase("weixin://"))
            {
                OnSendMessage(url);
            }
            else if (url.StartsWithIgnoreCase("airdroid://"))
            {
                try
                {
                    // After the prefix is removed, the rest is split on '?'. More than one '?'
                    // produces more than two parts, and the message is dropped.
                    var parse = url.Replace("airdroid://", "")
                        .Split(new[] { '?' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parse.Length == 1 || parse.Length == 2)
                    {
                        var json = new JsonObject { { "action", parse[0] } };

                        if (parse.Length == 2)
                            foreach (var item in parse[1].Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                // Empty parts are dropped, so "a=" and "a=b=c" both fail the
                                // two-part check and are skipped.
                                var pair = item.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                                if (pair.Length == 2)
                                {
                                    var v = pair[1];
                                    if (v.IsDigit())
                                    {
                                        var iv = v.Convert2Int();
                                        json.Add(pair[0], iv);
                                    }
                                    else
                                    {
                                        if (v.StartsWithIgnoreCase("http") || v.StartsWithIgnoreCase("mailto"))
                                            v = HttpUtility.UrlDecode(v);
                                        json.Add(pair[0], v);
                                    }
                                }
                            }

                        var inner = JsonParser.SaveString(json);

                        if (!inner.IsEmpty())
                        {
                            OnSendMessage(inner);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                if (url.EqualsIgnoreCase("about:blank")) e.Cancel = true;
            }
            LogContext.Log(
                $"Control Name:{Name}, Url={e.Uri}, NavigationId={e.NavigationId}",
                nameof(OnFrameNavigationStarting));
        }

        /// <summary>
        /// Reapplies the saved scroll offset when any frame finishes loading while going back.
        /// CoreWebView2.Source is the top-level document, so the lookup uses the main page's URL.
        /// </summary>
        private void OnFrameNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var url = ((CoreWebView2)sender).Source;
            var scrollPosition = _historyPosition.GetValue(url);
            if (!e.IsSuccess)
            {
                LogContext.Log(
                    $@"Control Name:{Name}==>IsSuccess:{e.IsSuccess}, HttpStatusCode:{e.HttpStatusCode}, " +
                    $@"WebErrorStatus:{e.WebErrorStatus}, Scroll Position:{scrollPosition}, Scroll Back:{_scrollBack}, Url:{url}",
                    nameof(OnFrameNavigationCompleted));
            }

            if (_scrollBack) ScrollTo(new Point(0, scrollPosition));

            LogContext.Log(
                $"Control Name:{Name}, Url={url}, NavigationId={e.NavigationId}",
                nameof(OnFrameNavigationCompleted));
        }

        /// <summary>
        /// Runs each time new content starts loading. It hides the browser window unless the
        /// version matches one specific string, injects the mouse and drag listeners unless going
        /// back, adds the double-click listener when needed, and reports progress 1.
        /// </summary>
        private void OnContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            if (!_webView2Environment.BrowserVersionString.EqualsIgnoreCase("109.0.1518.140")) HideMsEdgeWebView2ExeWindows();
            if (!_scrollBack)
            {
                // The listeners are re-added for each new document because injected scripts do not
                // survive navigation.
                if (AllowMouseDown || AllowDrop || AllowWebBrowserDrop)
                {
                    OnBrowserDocumentCompleted();
                }
            }

            if (DoubleClick != null) InjectJsDoubleClickEvent();
            OnChangedProgress(1);

            if (IsDebugLog)
            {
                LogContext.Log(
                    $"Control Name:{Name}, NavigationId={e.NavigationId}, IsErrorPage={e.IsErrorPage}",
                    nameof(OnContentLoading));
            }

            LogContext.LogTimeDifference(_navdateTime,
                $"Control Name:{Name}'s, NavigationId={e.NavigationId} OnContentLoading");
        }

        /// <summary>
        /// Hides the indicator as soon as the DOM is ready, before NavigationCompleted.
        /// </summary>
        private void OnDOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            SendImageToBackOrFront(false);
            OnChangedProgress(1);
            LogContext.LogTimeDifference(_navdateTime,
                $"Control Name:{Name}'s, NavigationId={e.NavigationId} OnDOMContentLoaded");
        }

        /// <summary>
        /// Logs the message and posts ClickDocument to the current synchronization context, so
        /// public handlers run after this callback returns. With AllowEmbedLoading set, the
        /// indicator is shown as well.
        /// </summary>
        private void OnReceivedMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            LogContext.Log("Source=" + e.Source + ", WebMessageAsJson=" + e.WebMessageAsJson, nameof(OnReceivedMessage));

            if (AllowEmbedLoading)
                SendImageToBackOrFront(true);

            SynchronizationContext.Current.Post(_ =>
            {
                ClickDocument(e.Source, e.WebMessageAsJson);
            }, null);
        }

        /// <summary>
        /// Logs the failure details and reloads the view when the render process exited; other
        /// kinds are only logged.
        /// </summary>
        private void OnProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine($"ExitCode={e.ExitCode}, ProcessFailedKind={e.ProcessFailedKind}")
                    .AppendLine($"FailureSourceModulePath=" + e.FailureSourceModulePath)
                    .AppendLine($"ProcessDescription=" + e.ProcessDescription).AppendLine($"Reason={e.Reason}");

                LogContext.Log($"{sb}", nameof(OnProcessFailed));

                if (e.ProcessFailedKind == CoreWebView2ProcessFailedKind.RenderProcessExited)
                    _webView.Reload();
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(OnProcessFailed));
            }
        }

        /// <summary>
        /// When the custom menu is enabled and a ContextMenuStrip exists, replaces the browser's
        /// items with copies of the strip's items. Menu items become commands with a PNG icon,
        /// separators become separators, and other item kinds are skipped. Each command's CommandId
        /// is mapped to its repository method when _menuMethods exists.
        /// </summary>
        private void OnContextMenuRequested(object sender, CoreWebView2ContextMenuRequestedEventArgs e)
        {
            if (IsWebBrowserContextMenuEnabled && ContextMenuStrip != null)
            {
                

                using (e.GetDeferral())
                {
                    try
                    {
                        // The loop re-reads Count after each removal and always removes the last
                        // item. With 3 items it removes indices 2, 1 and 0, then i becomes -1 and
                        // the loop stops.
                        var count = e.MenuItems.Count - 1;

                        for (var i = count; i >= 0; i = e.MenuItems.Count - 1)
                        {
                            e.MenuItems.RemoveAt(i);
                        }

                        foreach (ToolStripItem item in ContextMenuStrip.Items)
                        {
                            CoreWebView2ContextMenuItem custMenu = null;

                            if (item is ToolStripMenuItem)
                            {
                                // Images are re-encoded as PNG streams for the WebView2 menu item;
                                // items without an image get no icon.
                                var stream = item.Image != null ? ImageToIStream.GetStream(item.Image, ImageFormat.Png) : null;
                                custMenu = _webView2Environment.CreateContextMenuItem(item.Text, stream,
                                    CoreWebView2ContextMenuItemKind.Command);

                                if (MenuObjectRepository?.MenuMethods?.ContainsKey(item.Name) == true)
                                {
                                    var kv = MenuObjectRepository.MenuMethods[item.Name];
                                    if (_menuMethods != null)
                                    {
                                        // A CommandId already present is overwritten, so the
                                        // newest mapping wins.
                                        if (!_menuMethods.ContainsKey(custMenu.CommandId))
                                        {
                                            _menuMethods.Add(custMenu.CommandId, kv);
                                        }
                                        else
                                        {
                                            _menuMethods[custMenu.CommandId] = kv;
                                        }
                                    }
                                }
                                

                                // Every command item shares one handler, which looks up its method
                                // by CommandId.
                                custMenu.CustomItemSelected += OnCustomItemSelectedMenuItem;
                            }
                            else if (item is ToolStripSeparator)
                            {
                                custMenu = _webView2Environment.CreateContextMenuItem(item.Text, null,
                                    CoreWebView2ContextMenuItemKind.Separator);
                            }

                            if (custMenu != null)
                            {
                                e.MenuItems.Add(custMenu);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogContext.Log(ex, nameof(OnContextMenuRequested));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the pair saved for the clicked item's CommandId and, when its value is
        /// non-null, starts TryCallMethodAsync without awaiting it.
        /// </summary>
        private void OnCustomItemSelectedMenuItem(object sender, object e)
        {
            var menuItem = (CoreWebView2ContextMenuItem)sender;
            var kv = _menuMethods.GetValue(menuItem.CommandId);
            if (kv.Value != null)
            {
                MenuObjectRepository.TryCallMethodAsync(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Attached only when IsDebugLog was set at initialization; it logs the request. When a
        /// response is already present, the second log repeats the request text with the reason
        /// phrase appended.
        /// </summary>
        private void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var url = e.Request.Uri;
            if (IsDebugLog)
            {
                var sb = new StringBuilder(100);

                sb.Append("Control Name:" + Name + "==>Request Uri:" + url + ", ")
                    .Append($"Method:{e.Request.Method}, Resouce Type:{e.ResourceContext}");

                LogContext.Log($"{sb}", nameof(OnWebResourceRequested));

                if (e.Response != null)
                {
                    sb.Append("\tResponse ReasonPhrase:" + e.Response.ReasonPhrase);
                    LogContext.Log($"{sb}", nameof(OnWebResourceRequested));
                }
            }
        }
        #endregion

        /// <summary>
        /// Raises ChangedProgress through EdgeView.UITaskFactory; when that factory is null, the
        /// event is not raised.
        /// </summary>
        private void OnChangedProgress(double progress)
        {
            EdgeView.UITaskFactory?.StartNew(() =>
                ChangedProgress?.Invoke(this, progress));
        }

        /// <summary>
        /// Raised through the same factory, passing the original sender and arguments on.
        /// </summary>
        private void OnDocumentAvailable(object sender, EventArgs e)
        {
            EdgeView.UITaskFactory?.StartNew(() => OnDocumentAvailableMainFrame?.Invoke(sender, e));
        }

        private void OnUncaughtError(object sender, UncaughtEventArgs e)
        {
            EdgeView.UITaskFactory?.StartNew(() =>
                UncaughtError?.Invoke(sender, e));
        }

        /// <summary>
        /// Names the user data folder with an Md5 hash of the cache key (or a fixed string), under
        /// LogFolder. It builds a single switch string, adding logging switches when enabled. It
        /// tries the installed runtime first and falls back to BrowserExecutableFolder. If both
        /// fail, the environment stays null and only a log entry remains.
        /// </summary>
        private async Task InitializeWebView2Environment()
        {
            var cachepath = "";

            if (!_cachePath.IsEmpty())
            {
                cachepath = _cachePath.Md5();
            }
            else
            {
                cachepath = "WebView2Control".Md5();
            }

            var cacheName = cachepath;
            // The user data folder lives under the log folder; cacheName keeps the bare hash for
            // the log file name.
            cachepath = Path.Combine(CefSharpSetting.LogFolder, cachepath);
            var args = new StringBuilder();
            try
            {
                args.Append("--lang="+ CefSharpSetting.LangName + " ");

                // Every switch ends with a space so the next one appends cleanly into the single
                // string passed as AdditionalBrowserArguments.
                args.Append("--allow-insecure-localhost ")
                    .Append("--allow-running-insecure-content ")
                    .Append("--disable-breakpad ")
                    .Append("--disable-extensions ")
                    .Append("--disable-plugins ")
                    .Append("--disable-default-apps ")
                    .Append("--disable-sync ")
                    .Append("--disable-component-update ")
                    .Append("--disable-renderer-backgrounding ")
                    .Append("--disable-software-rasterizer ")
                    .Append("--enable-features=msWebView2CancelInitialNavigation ");

                args.Append("--enable-features=HardwareMediaKeyHandling ");
                args.Append("--enable-features=msWebView2TextureStream ");

                args.Append("--disable-features=TranslateUI ");
                args.Append("--disable-features=AutofillServerCommunication ");

                args.Append("--enable-features=msEnhancedTextContrast ")
                    .Append("--enable-features=msWebView2CodeCache ")
                    .Append("--enable-features=UseBackgroundNativeThreadPool ")
                    .Append("--enable-features=UseNativeThreadPool ");

                args.Append("--enable-gpu-rasterization --enable-zero-copy --ignore-gpu-blocklist ");

                args.Append("/prefetch:7 ");

                args.Append("--enable-features=msDelayLoadAuthenticationManager ")
                    .Append("--enable-features=msEdgeBestEffortFenceForStartup ");
                args.Append("--disable-features=msHubApps ");
                args.Append("--enable-features=BackForwardCache ");
                args.Append("--use-system-proxy-resolver --winhttp-proxy-resolver ");
                args.Append("--edge-webview-is-background ");

                args.Append("--enable-features=ThirdPartyStoragePartitioning ");
                args.Append("--enable-features=LightweightMode ");
                args.Append("--enable-begin-frame-scheduling ");
                // The disk cache size of 104857600 bytes is 100 x 1024 x 1024, that is 100 MiB.
                args.Append("--enable-direct-composition ")
                    .Append("--disable-gpu-vsync ")
                    .Append("--no-startup-window ")
                    .Append("--disable-background-timer-throttling ")
                    .Append("--enable-aggressive-domstorage-flushing ")
                    .Append("--disk-cache-size=104857600 ");

                args.Append("--high-dpi-support=1 --force-device-scale-factor=1 ");

                args.Append("--enable-features=IsolateOrigins,SitePerProcess,ProcessPerSite ");
                args.Append("--disable-features=msAccountAutoSignIn ")
                    .Append("--disable-java ")
                    .Append("--disable-blink-features=AutomationControlled ");
                args.Append("--enable-aggressive-domstorage-flushing ");
                args.Append("--thread-priority=high ")
                    .Append("--process-per-site ");

                if (CefSharpSetting.Logseverity == CefLogSeverity.Disable)
                {
                    args.Append("--disable-logging");
                }
                else
                {
                    // The log severity's integer value becomes the --v verbosity level.
                    var level = (int)CefSharpSetting.Logseverity;
                    var dt = LogContext.ConvertToEast8Time(DateTime.Now);
                    // The file name combines LogFolder, edge_debug, the day in East-8 time as
                    // yyyyMMdd, and the folder hash, all quoted in case the path contains spaces.
                    var logFolder = $@"{CefSharpSetting.LogFolder}\edge_debug.{dt:yyyyMMdd}";

                    var logFile = $@"""{logFolder}.{cacheName}.log""";
                    args.Append($"--enable-logging --log-file={logFile} --v={level} ");

                    if (CefSharpSetting.IsDebugNetLog)
                    {
                        // The net log goes to a JSON file with the same date prefix, capturing
                        // everything.
                        var endLog = $@"""{logFolder}.json""";
                        args.Append($@"--log-net-log=" + endLog + " " + "--net-log-capture-mode=Everything ");
                    }

                    args.Append("--disable-gpu-watchdog ");
                    args.Append("--webrtc-event-logging");
                }
            }
            catch
            {
            }

            // Extensions are off, scrollbars use the fluent overlay style, and this process claims
            // exclusive access to the user data folder.
            var envOptions = new CoreWebView2EnvironmentOptions(null, null, null, false)
            {
                AdditionalBrowserArguments = $"{args}",
                AreBrowserExtensionsEnabled = false,
                ScrollBarStyle = CoreWebView2ScrollbarStyle.FluentOverlay,
                IsCustomCrashReportingEnabled = true,
                ExclusiveUserDataFolderAccess = true,
                EnableTrackingPrevention = false,
                AllowSingleSignOnUsingOSPrimaryAccount = true
            };

            try
            {
                // A null browser folder uses the installed WebView2 runtime.
                _webView2Environment = await CoreWebView2Environment.CreateAsync(null, cachepath, envOptions);
            }
            catch
            {
                LogContext.Log($"Use path {CefSharpSetting.BrowserExecutableFolder} to create environment.", nameof(InitializeWebView2Environment));
                try
                {
                    _webView2Environment = await CoreWebView2Environment.CreateAsync(
                        CefSharpSetting.BrowserExecutableFolder, cachepath, envOptions);
                }
                catch (Exception exception)
                {
                    LogContext.Log(exception, nameof(InitializeWebView2Environment));
                }
            }

            LogContext.LogTimeDifference(_navdateTime, nameof(InitializeWebView2Environment));

            // Subscribes only if one of the two creation attempts succeeded.
            if (_webView2Environment != null)
                _webView2Environment.BrowserProcessExited += OnEnvironmentBrowserProcessExited;

        }

        /// <summary>
        /// Stores the core in _coreWeb and applies settings. The global debug flag turns on
        /// accelerator keys, default menus, script dialogs, the built-in error page and zoom
        /// controls. The reputation-check setting is skipped for one version and wrapped so a
        /// failure does not stop initialization.
        /// </summary>
        private void InitializeCoreWebView2Setting()
        {
            try
            {
                if (_webView?.CoreWebView2 != null)
                {
                    _coreWeb = _webView.CoreWebView2;

                    _coreWeb.Settings.AreBrowserAcceleratorKeysEnabled = CefSharpSetting.IsDebug || WebBrowserShortcutsEnabled;
                    _coreWeb.Settings.AreDevToolsEnabled = CefSharpSetting.EnableDevTools;
                    _coreWeb.Settings.AreDefaultContextMenusEnabled = CefSharpSetting.IsDebug || EnableDefaultContextMenu;
                    _coreWeb.Settings.AreDefaultScriptDialogsEnabled = CefSharpSetting.IsDebug;
                    _coreWeb.Settings.IsScriptEnabled = true;
                    _coreWeb.Settings.AreHostObjectsAllowed = true;
                    _coreWeb.Settings.IsBuiltInErrorPageEnabled = CefSharpSetting.IsDebug;
                    _coreWeb.Settings.IsStatusBarEnabled = false;
                    _coreWeb.Settings.IsZoomControlEnabled = CefSharpSetting.IsDebug;
                    _coreWeb.Settings.IsPinchZoomEnabled = false;
                    _coreWeb.Settings.IsPasswordAutosaveEnabled = false;
                    _coreWeb.Settings.IsGeneralAutofillEnabled = false;
                    _coreWeb.Settings.HiddenPdfToolbarItems = CoreWebView2PdfToolbarItems.None;
                    try
                    {
                        if (!CefSharpSetting.CurrentWebView2Version.EqualsIgnoreCase("109.0.1518.140")) 
                            _coreWeb.Settings.IsReputationCheckingRequired = false;
                    }
                    catch
                    {

                    }

                    _initializedCoreWebView2 = true;
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InitializeCoreWebView2Setting));
            }
        }

        /// <summary>
        /// Exposes a class instance (not a COM object) to page script under the given name,
        /// replacing any earlier object with that name. It also registers a document-created script
        /// that aliases it as a global variable, which applies to documents created after this
        /// call.
        /// </summary>
        private void AddRemoteObject(string name, object rawObject)
        {
            try
            {
                var t = rawObject.GetType();
                if (!t.IsClass || t.IsCOMObject) return;

                if (_remoteHost.ContainsKey(name))
                    _remoteHost[name] = rawObject;
                else
                    _remoteHost.Add(name, rawObject);

                this.InvokeOnUiThreadIfRequired(() =>
                {
                    _coreWeb?.AddHostObjectToScript(name, rawObject);
                    _coreWeb?.AddScriptToExecuteOnDocumentCreatedAsync(
                        "var " + name + " = window.chrome.webview.hostObjects." + name + ";");
                });
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(AddRemoteObject));
            }
        }

        /// <summary>
        /// Iterates over a copy of the keys because removing entries while enumerating the
        /// dictionary itself would throw. Each key is removed in its own try so one failure does
        /// not stop the rest.
        /// </summary>
        private void RemoveRemoteObject()
        {
            foreach (var key in _remoteHost.Cloneable().Keys)
                try
                {
                    _remoteHost?.RemoveKey(key);
                    _coreWeb?.RemoveHostObjectFromScript(key);
                }
                catch (Exception ex)
                {
                    LogContext.Log(ex, nameof(RemoveRemoteObject));
                }
        }

        /// <summary>
        /// Navigates on a thread-pool worker: resets the wait handle, starts Navigate on the UI
        /// thread (or signals at once if there is no core), then blocks until OnNavigatedCompleted
        /// signals. Awaiting it therefore resumes the caller only after the page completes or
        /// fails.
        /// </summary>
        private async Task NavigateAsync(string url)
        {
            try
            {
                await Task.Run(() =>
                {
                    _webView2AsyncWait?.Reset();
                    this.InvokeOnUiThreadIfRequired(() => { if (_coreWeb != null) _coreWeb.Navigate(url); else _webView2AsyncWait?.Set(); });
                    // WaitOne has no timeout; only a Set from OnNavigatedCompleted or the no-core
                    // branch ends the wait.
                    _webView2AsyncWait?.WaitOne();
                }, CancellationToken.None);
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(NavigateAsync));
            }
        }

        /// <summary>
        /// Runs a script and only logs its JSON result; exceptions are swallowed.
        /// </summary>
        internal async void GetHtmlBodyAsync(string script)
        {
            try
            {
                var result = await _coreWeb?.ExecuteScriptAsync(script);

                LogContext.Log("Html Body:" + result, nameof(GetHtmlBodyAsync));
            }
            catch
            {
            }
        }

        /// <summary>
        ///     执行异步Js脚本, 并记录对应的结果值
        /// </summary>
        public void GetHtmlBodyTask(string script)
        {
            try
            {
                _coreWeb?.ExecuteScriptAsync(script).ContinueWith(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        var html = t.Result;
                        LogContext.Log("Html Body:" + html, nameof(GetHtmlBodyTask));
                    }
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Attaches the core handlers; requires _coreWeb to be set already. IsDebugLog decides here
        /// whether every resource request is filtered and logged, using the shorter overload for
        /// one specific version.
        /// </summary>
        private void InitializeCoreWebEvents()
        {
            _coreWeb.ContentLoading += OnContentLoading;
            _coreWeb.DOMContentLoaded += OnDOMContentLoaded;
            _coreWeb.WebMessageReceived += OnReceivedMessage;
            _coreWeb.FrameNavigationStarting += OnFrameNavigationStarting;
            _coreWeb.FrameNavigationCompleted += OnFrameNavigationCompleted;
            _coreWeb.ProcessFailed += OnProcessFailed;

            if (IsDebugLog)
            {
                try
                {
                    if (CefSharpSetting.CurrentWebView2Version.EqualsIgnoreCase("109.0.1518.140"))
                        _coreWeb.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                    else
                        _coreWeb.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All,
                            CoreWebView2WebResourceRequestSourceKinds.All);
                }
                catch
                {
                }

                _coreWeb.WebResourceRequested += OnWebResourceRequested;
            }
        }

        /// <summary>
        /// Detaches the core handlers added by InitializeCoreWebEvents, and the scroll recorder.
        /// Exceptions are logged, and _coreWeb is set to null in any case so later script helpers
        /// do nothing.
        /// </summary>
        private void DisposeCoreWebEvent()
        {
            if (_coreWeb != null)
            {
                try
                {
                    _coreWeb.RemoveScriptToExecuteOnDocumentCreated(
                        "window.chrome.webview.postMessage(window.document.URL);");
                    _coreWeb.ContentLoading -= OnContentLoading;
                    _coreWeb.DOMContentLoaded -= OnDOMContentLoaded;
                    _coreWeb.WebMessageReceived -= OnReceivedMessage;
                    _coreWeb.FrameNavigationStarting -= OnFrameNavigationStarting;
                    _coreWeb.FrameNavigationCompleted -= OnFrameNavigationCompleted;
                    _coreWeb.ProcessFailed -= OnProcessFailed;

                    if (IsDebugLog)
                    {
                        try
                        {
                            if (CefSharpSetting.CurrentWebView2Version.EqualsIgnoreCase("109.0.1518.140"))
                                _coreWeb.RemoveWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                            else
                                _coreWeb.RemoveWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All,
                                    CoreWebView2WebResourceRequestSourceKinds.All);
                        }
                        catch
                        {
                        }
                        _coreWeb.WebResourceRequested -= OnWebResourceRequested;
                    }

                    if (MouseDownWebView2 != null) MouseDownWebView2 -= OnMouseDownWebView2;
                }
                catch (Exception e)
                {
                    LogContext.Log(e, nameof(DisposeCoreWebEvent));
                }

                _coreWeb = null;
            }
        }

        /// <summary>
        /// Runs once. It attaches the view events before EnsureCoreWebView2Async so
        /// InitializationCompleted is caught and sets _coreWeb. Core events and the menu are wired
        /// only afterwards, because they use _coreWeb. Errors are logged and raised as
        /// UncaughtError, and _isInitialized stays false so a later call can try again.
        /// </summary>
        private async Task InitializeAsync(string url)
        {
            lock (_syncLock)
            {
                if (_isInitializing || _isInitialized) return;
                _isInitializing = true;
            }

            try
            {
                InitialWebView2Events();
                // Waits for the environment started in InitializeWebView2 so the core is created
                // on it.
                await _environmentCreation;
                await _webView.EnsureCoreWebView2Async(_webView2Environment);

                InitializeCoreWebEvents();
                CreateCustomContextMenu();
                _isInitialized = true;

                _webView.Visible = true;
                Url = url;
                _webView.Source = new Uri(url);
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, nameof(InitializeAsync));
                OnUncaughtError(this, new UncaughtEventArgs(ex));
            }
            finally
            {
                // Cleared even on failure so the lock check does not block later calls forever.
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Attaches the view-level handlers; Dispose detaches the navigation and key handlers.
        /// </summary>
        private void InitialWebView2Events()
        {
            _webView.CoreWebView2InitializationCompleted += OnInitializationCompleted;
            _webView.NavigationStarting += OnNavigatingStarting;
            _webView.NavigationCompleted += OnNavigatedCompleted;
            _webView.KeyDown += OnWebViewKeyDown;
        }

        /// <summary>
        /// Only when the custom menu is enabled: it turns default menus back on, attaches
        /// OnContextMenuRequested, and creates _menuMethods.
        /// </summary>
        private void CreateCustomContextMenu()
        {
            if (_enabledContextMenu)
            {
                _coreWeb.Settings.AreDefaultContextMenusEnabled = true;

                _coreWeb.ContextMenuRequested += OnContextMenuRequested;

                try
                {
                    _menuMethods = new(MAX_CAPACITY);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Stores the cache key and URL, starts environment creation without awaiting it, and
        /// creates the hidden, docked WebView2. With a non-empty URL it initializes at once;
        /// otherwise Navigate does it later.
        /// </summary>
        internal async void InitializeWebView2(string url, string cachePath)
        {
            _cachePath = cachePath;
            _preInitializeStartUrl = url;
            _navdateTime = DateTime.Now;

            LogContext.Log($"{DateTime.Now:G} from ctor", nameof(InitializeWebView2));

            _environmentCreation = InitializeWebView2Environment();

            // Kept hidden until InitializeAsync finishes, so nothing shows before the core is
            // ready.
            _webView = new WebView2
            {
                Location = new Point(0, 0),
                Size = Size,
                Visible = false,
                ZoomFactor = 1,
                AllowExternalDrop = false,
                Dock = DockStyle.Fill,
                AccessibleName = "EdgeWebView2",
                Name = "EdgeWebView2"
            };

            if (!url.IsEmpty()) await InitializeAsync(url);
        }

        /// <summary>
        /// Logs the state and raises LoadingStateChanged through EdgeView.UITaskFactory, so
        /// handlers run on that factory's scheduler.
        /// </summary>
        internal void OnLoadingStateChanged(LoadingStateChangedEventArgs e)
        {
            LogContext.Log(
                $"IsLoading={e.IsLoading}, CanGoBack={e.CanGoBack}, CanGoForward={e.CanGoForward}",
                nameof(OnLoadingStateChanged));

            EdgeView.UITaskFactory?.StartNew(() =>
                LoadingStateChanged?.Invoke(this, e));
        }

        /// <summary>
        /// Same pattern as OnLoadingStateChanged, for Navigated.
        /// </summary>
        internal void OnNavigated(WebNavigatedEventArgs e)
        {
            LogContext.Log(
                $"CanGoBack={e.CanGoBack}, CanGoForward={e.CanGoForward}, HttpStatusCode={e.HttpStatusCode}, Url={e.Url}",
                nameof(OnNavigated));

            EdgeView.UITaskFactory?.StartNew(() =>  Navigated?.Invoke(this, e));
        }

        internal void OnNavigateError(LoadErrorEventArgs e)
        {
            LogContext.Log(
                $"ErrorCode={e.ErrorCode}, ErrorText={e.ErrorText}, FailedUrl={e.FailedUrl}",
                nameof(OnNavigateError));
            EdgeView.UITaskFactory?.StartNew(() => NavigateError?.Invoke(this, e));
        }

        internal void OnNavigating(WebNavigatingEventArgs e)
        {
            LogContext.Log($"CanGoBack={e.CanGoBack}, CanGoForward={e.CanGoForward}, Url={e.Url}",
                nameof(OnNavigating));

            EdgeView.UITaskFactory?.StartNew(() => Navigating?.Invoke(this, e));
        }

        /// <summary>
        /// Records whether this message asks Navigate to keep scroll state (a case-insensitive
        /// match), then raises NewMessage through the UI task factory.
        /// </summary>
        internal void OnSendMessage(string msg)
        {
            LogContext.Log("OnSendMessage>>>Control Name:" + Name + "==>" + msg, "", !IsDebugLog);
            // Every message overwrites the flag, so only the most recent message counts.
            _triggerNavigating = msg.ContainIgnoreCase("triggerNavigating");
            EdgeView.UITaskFactory?.StartNew(() => NewMessage?.Invoke(this, msg));
        }

        /// <summary>
        /// Does nothing, not even base.Dispose, when the global setting is not initialized. Host
        /// objects are removed while _coreWeb is still set, public events are cleared so
        /// subscribers are released, then core and view handlers are detached and the view and
        /// indicator are disposed. Errors are logged and base.Dispose still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!CefSharpSetting.IsInitialized)
                return;

            _isDisposed = true;
            try
            {
                RemoveRemoteObject();
                _menuMethods?.Clear();
                _menuMethods = null;
                MenuObjectRepository?.UnRegister(MenuObjectRepository.RegisterMenuName);
                _historyPosition?.Clear();
                _historyPosition = null;
                _webView2AsyncWait?.Dispose();
                LoadingStateChanged = null;
                Navigated = null;
                NavigateError = null;
                Navigating = null;
                ChangedProgress = null;
                OnDocumentAvailableMainFrame = null;
                UncaughtError = null;

                DisposeCoreWebEvent();
                if (_webView2Environment != null)
                    _webView2Environment.BrowserProcessExited -= OnEnvironmentBrowserProcessExited;

                if (_webView != null)
                {
                    _webView.NavigationStarting -= OnNavigatingStarting;
                    _webView.NavigationCompleted -= OnNavigatedCompleted;
                    _webView.KeyDown -= OnWebViewKeyDown;
                    Controls.Remove(_webView);
                    _webView?.Dispose();
                    _webView = null;
                }

                if (_picLoading != null)
                {
                    Controls.Remove(_picLoading);
                    _picLoading?.Dispose();
                    _picLoading = null;
                }
            }
            catch (Exception ex)
            {
                LogContext.Log(ex, "Dispose...");
            }

            base.Dispose(disposing);
            LogContext.Log($">>>{disposing}, UserControl's Name:{Name}", nameof(Dispose));
        }

        /// <summary>
        /// Skips all layout after disposal, and skips base layout for Bounds or Size changes, which
        /// OnSizeChanged handles.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            if (_isDisposed)
                return;

            if (e.AffectedProperty != "Bounds" && e.AffectedProperty != "Size") base.OnLayout(e);
        }

        /// <summary>
        /// Sizes the control from its grandparent's size, or from the parent's cached first size,
        /// minus BodySize. It resizes the parent to match unless KeepParentSize is set, resizes the
        /// view, and re-centres the indicator. Nothing happens when IsResized is off or the size is
        /// not positive.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            if (IsResized && Width > 0 && Height > 0)
            {
                base.OnSizeChanged(e);

                var parentSize = Size.Empty;
                var parentName = "";
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    if (Parent?.Parent != null)
                    {
                        parentName = Parent.Parent.Name;
                        parentSize = Parent.Parent.Size;
                        Size = parentSize - BodySize;
                    }
                    else if (Parent != null)
                    {
                        // The parent's first size is cached in its Tag because the parent is
                        // resized to this control below. For example, with the parent at 800x600
                        // and BodySize 0x40, each call gives 800x560 instead of shrinking by 40
                        // every time.
                        if (Parent.Tag == null) Parent.Tag = Parent.Size;
                        Size = (Size)Parent.Tag - BodySize;
                    }

                    if (!KeepParentSize && Parent != null) Parent.Size = Size;
                    if (_webView != null)
                        _webView.Size = Size;

                    if (_picLoading != null)
                    {
                        var size = Size;
                        // With a grandparent present, the indicator is centred on the
                        // grandparent's size rather than this control's.
                        if (!parentSize.IsEmpty) size = Parent.Parent.Size;
                        _picLoading.Location = new Point((size.Width - _picLoading.Width) / 2,
                            (size.Height - _picLoading.Height) / 2);
                    }
                });

                if (IsDebugLog || CefSharpSetting.IsDebug)
                {
                    var sb = new StringBuilder();
                    if (_webView == null)
                    {
                        sb.Append($"Initializing UserControl's Size:{Size}");
                    }
                    else
                    {
                        sb.AppendLine($"Control Name:{Name}, Size:{Size}, WebView2 Size:{_webView?.Size}")
                            .AppendLine($"\t\t\t\tParent Name:{Parent?.Name}, Parent Size:{Parent?.Size}")
                            .AppendLine($"\t\t\t\tParent Parent.Name:{parentName}, Parent Parent.Size:{parentSize}");
                    }

                    LogContext.Log($"{sb}", nameof(OnSizeChanged));
                }
            }
        }

        /// <summary>
        /// Runs the parent-based sizing again before repainting.
        /// </summary>
        public override void Refresh()
        {
            OnSizeChanged(new EventArgs());
            base.Refresh();
        }
        #endregion
    }
}
