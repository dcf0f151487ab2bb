/*
 * Exercises the browser control in four xUnit facts: its context menu, recovery after a crashed
 * page, release of the browser on Dispose, and debug logging. Each fact hands an async body to
 * Ui.Run and shows a page with a setup callback. It then drives the browser and checks what the
 * control raised, logged or called. The nested Repository fake writes each call to Calls as a
 * string, so a fact can assert which calls happened and in what order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using quameVik.CoreCefSharp.Menu;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class BrowserTests
    {
        /// <summary>
        /// MenuMethods maps a menu item Name to a method name and a target. Both methods only
        /// append to Calls, and TryCallMethodAsync always reports success.
        /// </summary>
        private class Repository : IMenuObjectRepository
        {
            public Dictionary<string, KeyValuePair<string, object>> MenuMethods { get; } =
                new Dictionary<string, KeyValuePair<string, object>>();

            public string RegisterMenuName => "page menu";

            public List<string> Calls { get; } = new List<string>();

            public void UnRegister(string menuName)
            {
                Calls.Add("UnRegister " + menuName);
            }

            public Task<bool> TryCallMethodAsync(string method, object target)
            {
                Calls.Add(method + " " + target);
                return Task.FromResult(true);
            }
        }

        [Fact]
        public void ContextMenuShowsTheStripAndCallsTheRepository()
        {
            Ui.Run(async () =>
            {
                var repository = new Repository();
                repository.MenuMethods["open"] = new KeyValuePair<string, object>("OpenPage", "target");
                var strip = new ContextMenuStrip();
                strip.Items.Add(new ToolStripMenuItem("Copy") { Name = "copy", Image = new Bitmap(16, 16) });
                strip.Items.Add(new ToolStripSeparator());
                strip.Items.Add(new ToolStripMenuItem("Open") { Name = "open" });
                var control = await Ui.Show(Ui.Page(), c =>
                {
                    c.IsWebBrowserContextMenuEnabled = true;
                    c.ContextMenuStrip = strip;
                    c.MenuObjectRepository = repository;
                });

                var shown = control.Browser().OpenContextMenu();
                // Kinds and labels should follow the strip order. The separator's label is empty,
                // which is why "Separator " has a trailing space.
                Assert.Equal(new[] { "Command Copy", "Separator ", "Command Open" }, shown.Select(item => item.Kind + " " + item.Label));
                shown[0].Choose();
                shown[2].Choose();
                // Choosing both commands should give exactly one call: Copy has no MenuMethods
                // entry, while open maps to OpenPage with target.
                Assert.Equal(new[] { "OpenPage target" }, repository.Calls);
            });
        }

        [Fact]
        public void ACrashedPageReloadsAndBrowsingDataCanBeCleared()
        {
            Ui.Run(async () =>
            {
                var page = Ui.Page();
                var control = await Ui.Show(page, c => c.IsDebugLog = true);
                var navigated = new List<string>();
                control.Navigated += (s, e) => navigated.Add(e.Url);

                // After the render process crashes, the control should reload the same page. It
                // should raise one Navigated event with that address and log a Request Uri line
                // for it.
                control.Browser().CrashRenderProcess();
                await Ui.Until(() => navigated.Count == 1);
                Assert.Equal(page, navigated[0]);
                Assert.Contains("Request Uri:" + page, Ui.Log());

                // No assertion follows, so these calls pass as long as nothing throws. The 100 ms
                // delay lets queued work run before the fact ends.
                control.ClearWebView2(DateTime.MinValue, DateTime.Now);
                control.OpenTaskManagerWindow();
                await Task.Delay(100);
            });
        }

        [Fact]
        public void DisposeLetsGoOfTheBrowser()
        {
            Ui.Run(async () =>
            {
                var repository = new Repository();
                var control = await Ui.Show(Ui.Page(), c => c.MenuObjectRepository = repository);
                var webView = control.Controls.OfType<WebView2>().Single();
                var browser = webView.CoreWebView2;

                control.Dispose();

                // Dispose should remove the TBWebView host object, unregister the page menu once,
                // and dispose the WebView2 child. Showing a page afterwards checks that a new
                // control still works.
                Assert.DoesNotContain("TBWebView", browser.HostObjects.Keys);
                Assert.Equal(new[] { "UnRegister page menu" }, repository.Calls);
                Assert.True(webView.IsDisposed);
                await Ui.Show(Ui.Page());
            });
        }

        [Fact]
        public void LinesAreLoggedAndLoggingArgumentsLoadThePage()
        {
            Ui.Run(async () =>
            {
                // Logseverity is static and shared with other tests, so the finally block puts it
                // back to Disable even when an assertion fails.
                CefSharpSetting.Logseverity = CefLogSeverity.Verbose;
                try
                {
                    var page = Ui.Page();
                    await Ui.Show(page);
                    var log = Ui.Log();
                    Assert.Contains("[ctor] WebView2Control Constructor", log);
                    Assert.Contains("Navigated: Uri=" + page, log);
                }
                finally
                {
                    CefSharpSetting.Logseverity = CefLogSeverity.Disable;
                }
            });
        }
    }
}
