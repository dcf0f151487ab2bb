using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace quameVik.CoreCefSharp.Extension
{
    public static class ControlExtension
    {
        public static void InvokeOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        /// <summary>
        ///     Runs method(a1,a2,...) in the page, each argument written as JSON
        /// </summary>
        public static Task<string> ExecuteScriptAsync(this WebView2 webView, string method, params object[] args)
        {
            var serializer = new JavaScriptSerializer();
            var script = method + "(" + string.Join(",", args.Select(serializer.Serialize)) + ")";
            return webView.ExecuteScriptAsync(script);
        }
    }
}
