// Stands in for the Microsoft Edge WebView2 browser off Windows: a plain stand-in, not the browser.
using System;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2ProcessFailedEventArgs : EventArgs
    {
        internal CoreWebView2ProcessFailedEventArgs(CoreWebView2ProcessFailedKind processFailedKind,
            CoreWebView2ProcessFailedReason reason, int exitCode)
        {
            ProcessFailedKind = processFailedKind;
            Reason = reason;
            ExitCode = exitCode;
        }

        public CoreWebView2ProcessFailedKind ProcessFailedKind { get; }

        public CoreWebView2ProcessFailedReason Reason { get; }

        public int ExitCode { get; }

        public string FailureSourceModulePath => "";

        public string ProcessDescription => "";
    }
}
