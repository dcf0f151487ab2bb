using System.Windows.Forms;

namespace quameVik.CoreCefSharp
{
    public class BaseBrowserUserControl : UserControl
    {
        public delegate void NewMessageHandler(object sender, string message);

        public delegate void WebBrowserProgressHandler(object sender, double progress);
    }
}
