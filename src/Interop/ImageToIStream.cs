using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace quameVik.CoreCefSharp.Interop
{
    internal static class ImageToIStream
    {
        public static Stream GetStream(Image image, ImageFormat format)
        {
            var stream = new MemoryStream();
            image.Save(stream, format);
            stream.Position = 0;
            return stream;
        }
    }
}
