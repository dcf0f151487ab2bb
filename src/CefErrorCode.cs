namespace quameVik.CoreCefSharp
{
    /// <summary>
    ///     Chromium's net error numbers
    /// </summary>
    public enum CefErrorCode
    {
        None = 0,
        TimedOut = -7,
        Unexpected = -9,
        ConnectionReset = -101,
        ConnectionAborted = -103,
        ConnectionFailed = -104,
        InternetDisconnected = -106,
        AddressUnreachable = -109,
        InvalidRedirect = -303
    }
}
