using System.Drawing;

namespace quameVik.CoreCefSharp.Properties
{
    internal static class Resources
    {
        /// <summary>
        ///     The 16x16 loading picture, embedded in the assembly
        /// </summary>
        internal static Bitmap loading_16 =>
            new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("quameVik.CoreCefSharp.Properties.loading_16.gif"));
    }
}
