/*
 * Multi-value binding converter that builds an opaque WPF Color from three bound components. The
 * converter parameter names a ColorFormat, which decides how the three components are read. Byte
 * formats copy the raw bytes; normalized formats go through
 * ColorUtil.ConvertNormalizedColorToByte; HSL goes through ColorUtil.ConvertHSLtoRGB. The BGR
 * variants read the first and third values in swapped order. Every branch checks the element types
 * before casting, throwing ArgumentException on a mismatch. ConvertBack throws, so bindings using
 * it must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    public class ColorConverter : IMultiValueConverter
    {        
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A default Color starts with all channels at zero; alpha is set after the switch.
            Color color = new Color();
            
            // The parameter must be a string naming a ColorFormat member, matched
            // case-sensitively. A null, non-string or unknown name throws here, before any value
            // is read.
            ColorFormat format = (ColorFormat)System.Enum.Parse(typeof(ColorFormat), (string)parameter);

            switch (format)
            {
                case ColorFormat.RGB_BYTE:
                // Any parsed format without its own case is treated as RGB bytes.
                default:
                    {
                        ErrorOnNonByteData(values);
                        // At least three values are required; any further elements are ignored.
                        color.R = (byte)values[0];
                        color.G = (byte)values[1];
                        color.B = (byte)values[2];
                        break;
                    }
                case ColorFormat.BGR_BYTE:
                    {
                        ErrorOnNonByteData(values);
                        // In BGR order the first value is blue; for example, values {10, 20, 30}
                        // give R=30, G=20, B=10.
                        color.R = (byte)values[2];
                        color.G = (byte)values[1];
                        color.B = (byte)values[0];
                        break;
                    }
                case ColorFormat.RGB_NORMALIZED:
                    {
                        ErrorOnNonNormalizedColorData(values);
                        color.R = ColorUtil.ConvertNormalizedColorToByte((JalreRio.Core.NormalizedColorValue)values[0]);
                        color.G = ColorUtil.ConvertNormalizedColorToByte((JalreRio.Core.NormalizedColorValue)values[1]);
                        color.B = ColorUtil.ConvertNormalizedColorToByte((JalreRio.Core.NormalizedColorValue)values[2]);
                        break;
                    }
                case ColorFormat.BGR_NORMALIZED:
                    {
                        ErrorOnNonNormalizedColorData(values);
                        color.R = ColorUtil.ConvertNormalizedColorToByte((JalreRio.Core.NormalizedColorValue)values[2]);
                        color.G = ColorUtil.ConvertNormalizedColorToByte((JalreRio.Core.NormalizedColorValue)values[1]);
                        color.B = ColorUtil.ConvertNormalizedColorToByte((JalreRio.Core.NormalizedColorValue)values[0]);
                        break;
                    }
                case ColorFormat.HSL:
                    {
                        ErrorOnNonHSLData(values);
                        double R = 0;
                        double G = 0;
                        double B = 0;
                        ColorUtil.ConvertHSLtoRGB((JalreRio.Core.HSLValue)values[0], (JalreRio.Core.HSLValue)values[1], (JalreRio.Core.HSLValue)values[2], out R, out G, out B);
                        // The double-to-byte cast drops the fraction, so 127.9 becomes 127.
                        color.R = (byte)R;
                        color.G = (byte)G;
                        color.B = (byte)B;
                        break;
                    }
            }

            // Alpha is forced to 255 in every branch, so the result is never transparent.
            color.A = (byte)255;

            return color;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void ErrorOnNonByteData(object[] values)
        {
            // GetType requires exact byte values, so a boxed int such as 255 is rejected; a null
            // element throws NullReferenceException rather than ArgumentException.
            if (values[0].GetType() != typeof(byte) || values[1].GetType() != typeof(byte) || values[2].GetType() != typeof(byte))
            {
                throw new System.ArgumentException("Cannot perform conversion. Input data is of unexpected type based on the specified conversion parameter.");
            }
        }

        private void ErrorOnNonHSLData(object[] values)
        {
            // Unlike the other two checks this uses 'is', so a null element fails the test and
            // produces ArgumentException.
            if (!(values[0] is JalreRio.Core.HSLValue) || !(values[1] is JalreRio.Core.HSLValue) || !(values[2] is JalreRio.Core.HSLValue))
            {
                throw new System.ArgumentException("Cannot perform conversion. Input data is of unexpected type based on the specified conversion parameter.");
            }
        }

        private void ErrorOnNonNormalizedColorData(object[] values)
        {
            if (values[0].GetType() != typeof(JalreRio.Core.NormalizedColorValue) || values[1].GetType() != typeof(JalreRio.Core.NormalizedColorValue) || values[2].GetType() != typeof(JalreRio.Core.NormalizedColorValue))
            {
                throw new System.ArgumentException("Cannot perform conversion. Input data is of unexpected type based on the specified conversion parameter.");
            }
        }
    }
}
