using System.Drawing.Imaging;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JalreRio.Core
{
    /// <summary>Conversions between GDI+ bitmaps, WPF bitmap sources, PNG bytes and Image elements.</summary>
    public static class ImageConvert
    {
        /// <summary>A frozen copy of the bitmap for WPF; null for null.</summary>
        public static BitmapSource BitmapToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                frame.Freeze();
                return frame;
            }
        }

        public static byte[] BitmapSourceToPngBuffer(BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>An Image element of the given size showing the source; null when there is no source.</summary>
        public static Image GetImageForSource(ImageSource source, double width, double height)
        {
            if (source == null)
            {
                return null;
            }
            return new Image { Source = source, Width = width, Height = height };
        }
    }
}
