/*
 * Turns a bound height into a clip rectangle at the origin, 190 units wide and 35 units shorter
 * than the input; conversion back is refused.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Bookshelf.Shell.Controls
{
    public class CoverClipRectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ( targetType != typeof(Rect) ) throw new InvalidOperationException("The target must be of type Rect");

            // The value must be a boxed double; for example, 300 gives Rect(0, 0, 190, 265).
            // Inputs under 35 give a negative height, which the Rect constructor rejects.
            var height = (double)value - 35;
            return new Rect(0, 0, 190, height);

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }    
    }
}
