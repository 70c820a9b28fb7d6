using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    /// <summary>Shows a bitmap the engine made (e.g. a book's cover) in a WPF Image.</summary>
    public class BitmapSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Bitmap bitmap = value as Bitmap;
            return bitmap == null ? null : ImageConvert.BitmapToBitmapSource(bitmap);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
