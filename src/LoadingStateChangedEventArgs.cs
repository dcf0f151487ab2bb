using System;

namespace quameVik.CoreCefSharp
{
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool canGoBack, bool canGoForward, bool isLoading)
        {
            CanGoBack = canGoBack;
            CanGoForward = canGoForward;
            IsLoading = isLoading;
        }

        public bool CanGoBack { get; }

        public bool CanGoForward { get; }

        public bool IsLoading { get; }
    }
}
