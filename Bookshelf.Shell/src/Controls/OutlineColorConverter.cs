/*
 * Builds the colour exactly as ColorConverter does, from the same values and format parameter,
 * then returns it passed through ColorUtil.ChangeLightness with 0.3; conversion back is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    public class OutlineColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A new ColorConverter per call applies the same type checks, so the same exceptions
            // surface from this converter.
            var colorConverter = new ColorConverter();
            var color = (System.Windows.Media.Color)colorConverter.Convert(values, targetType, parameter, culture);
            return ColorUtil.ChangeLightness(color, .3);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
