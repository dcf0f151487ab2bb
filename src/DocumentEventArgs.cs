using System;

namespace quameVik.CoreCefSharp
{
    public class DocumentEventArgs : EventArgs
    {
        public string EventType { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public object Contents { get; set; }
    }
}
