/*
 * Opens a file page in a control from EdgeView.Create and waits for Navigated. It then checks the
 * URL and status, the child controls, the order of the first and last stage events, the TBWebView
 * host object and the cache folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using quameVik.CoreCefSharp.Extension;
using Xunit;

namespace quameVik.CoreCefSharp.Tests
{
    public class StartTests
    {
        [Fact]
        public void CreatedControlLoadsItsPageAndReportsEachStage()
        {
            Ui.Run(async () =>
            {
                var page = Ui.Page();
                var events = new List<string>();
                WebNavigatedEventArgs navigated = null;
                var control = EdgeView.Create(page, 800, 600, "start-cache");
                // Right after Create, the loading picture comes before the WebView2 child.
                Assert.Equal(new[] { "Loading_Picture", "EdgeWebView2" }, control.Controls.Cast<Control>().Select(c => c.Name));
                control.Navigating += (s, e) => events.Add("Navigating " + e.Url);
                control.LoadingStateChanged += (s, e) => events.Add("Loading " + e.IsLoading);
                control.ChangedProgress += (s, p) => events.Add("Progress " + p);
                control.OnDocumentAvailableMainFrame += (s, e) => events.Add("Document");
                control.Navigated += (s, e) => navigated = e;
                var form = new Form();
                form.Controls.Add(control);
                form.Show();

                await Ui.Until(() => navigated != null);

                Assert.Equal(page, navigated.Url);
                Assert.Equal(200, navigated.HttpStatusCode);
                // Only the ends of the event list are fixed, and the events in between may vary in
                // number.
                Assert.Equal(new[] { "Progress 0.1", "Loading True", "Navigating " + page }, events.Take(3));
                Assert.Equal(new[] { "Progress 1", "Loading False", "Document" }, events.Skip(events.Count - 3));
                Assert.Contains("TBWebView", control.Browser().HostObjects.Keys);
                // The cache folder sits inside LogFolder and is named by the Md5 of the name given
                // to Create.
                Assert.True(Directory.Exists(Path.Combine(CefSharpSetting.LogFolder, "start-cache".Md5())));
                form.Dispose();
            });
        }
    }
}
