using System;

namespace quameVik.CoreCefSharp
{
    public class UncaughtEventArgs : EventArgs
    {
        public UncaughtEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
