using System;

namespace quameVik.CoreCefSharp
{
    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode, string errorText, string failedUrl)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public CefErrorCode ErrorCode { get; }

        public string ErrorText { get; }

        public string FailedUrl { get; }
    }
}
