using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace JalreRio.Controls.Data
{
    /// <summary>Shows what is true (or, for other values, present) and collapses the rest.</summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = value is bool ? (bool)value : value != null;
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
