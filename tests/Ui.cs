/*
 * Gives every test one STA thread running a WinForms message loop, made on first use and kept for
 * the whole run, which is why test parallelization is turned off. Run posts a test onto that
 * thread and waits for it. Until polls a condition without blocking the loop. Page and Show set up
 * pages and shown controls, and Log and Browser read the library's log files and inner WebView2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using quameVik.CoreCefSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace quameVik.CoreCefSharp.Tests
{
    /// <summary>
    ///     One UI thread with a WinForms message loop, started through EdgeView as a program starts the library
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Lazy makes Start run only once, on the first Run.
        /// </summary>
        private static readonly Lazy<SynchronizationContext> Context = new Lazy<SynchronizationContext>(Start);

        private static readonly List<Exception> Errors = new List<Exception>();

        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "edgeview-tests-" + Guid.NewGuid().ToString("N"));

        private static SynchronizationContext Start()
        {
            SynchronizationContext context = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                // Exceptions caught by the message loop land here and fail the Run that checks
                // Errors.
                Application.ThreadException += (s, e) => Errors.Add(e.Exception);
                // LogFolder is set before Initialize so that logs and caches go to this run's temp
                // folder.
                CefSharpSetting.LogFolder = Folder;
                EdgeView.Initialize();
                context = SynchronizationContext.Current;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Start blocks until the thread has stored its context, so the Lazy never hands out an
            // unset value.
            ready.Wait();
            return context;
        }

        public static void Run(Func<Task> test)
        {
            var done = new TaskCompletionSource<bool>();
            // Posting runs the test on the UI thread, and any failure is passed to done so that
            // Wait rethrows it here.
            Context.Value.Post(async _ =>
            {
                try
                {
                    await test();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), "the test did not end");
            Assert.Empty(Errors);
        }

        public static async Task Until(Func<bool> condition)
        {
            // Waits up to 1000 times for 10 ms, about ten seconds, yielding to the message loop
            // each time, and then checks the condition once more.
            for (var i = 0; i < 1000 && !condition(); i++) await Task.Delay(10);
            Assert.True(condition(), "waited in vain");
        }

        public static string Page(string html = "<html><body>page</body></html>")
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(path, html);
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>
        ///     A control made by EdgeView in a shown Form, after the setup, once its first page has loaded
        /// </summary>
        public static async Task<WebView2Control> Show(string url, Action<WebView2Control> setup = null)
        {
            var control = EdgeView.Create(url, 800, 600, "");
            // setup runs before the form is shown, so handlers it adds see the first navigation.
            setup?.Invoke(control);
            var navigated = false;
            control.Navigated += (s, e) => navigated = true;
            var form = new Form { Size = new System.Drawing.Size(800, 600) };
            form.Controls.Add(control);
            form.Show();
            await Until(() => navigated);
            return control;
        }

        public static string Log()
        {
            return string.Concat(Directory.GetFiles(Folder, "*.log").Select(file =>
                new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        }

        public static CoreWebView2 Browser(this WebView2Control control)
        {
            // Single throws unless there is exactly one WebView2 child.
            return control.Controls.OfType<WebView2>().Single().CoreWebView2;
        }
    }
}
