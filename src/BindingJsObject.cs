using System.Runtime.InteropServices;

namespace quameVik.CoreCefSharp
{
    /// <summary>
    ///     The host object the page reaches as TBWebView
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class BindingJsObject
    {
        private readonly WebView2Control _control;

        public BindingJsObject(WebView2Control control)
        {
            _control = control;
        }

        public string Name { get; set; }
    }
}
