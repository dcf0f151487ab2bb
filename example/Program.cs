using System;
using System.Windows.Forms;

namespace quameVik.CoreCefSharp.Example
{
    internal static class Program
    {
        /// <summary>
        ///     Shows the address of the first argument and writes each navigation to the console
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            EdgeView.Initialize();
            var browser = EdgeView.Create(args[0], 800, 600, "");
            browser.Navigating += (s, e) => Console.WriteLine($"Navigating {e.Url}");
            browser.Navigated += (s, e) => Console.WriteLine($"Navigated {e.Url} {e.HttpStatusCode}");
            browser.NavigateError += (s, e) => Console.WriteLine($"NavigateError {e.ErrorCode} {e.ErrorText} {e.FailedUrl}");

            var form = new Form { Text = "WebView2Control", Width = 800, Height = 600 };
            form.Controls.Add(browser);
            Application.Run(form);
        }
    }
}
