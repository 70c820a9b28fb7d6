using System;
using System.Windows.Media;

namespace JalreRio.Core
{
    /// <summary>A value in [0, 1] (values outside are clamped), as an HSL component is.</summary>
    public class HSLValue
    {
        private readonly double fValue;

        public HSLValue(double value)
        {
            fValue = Math.Max(0.0, Math.Min(1.0, value));
        }

        public double Value
        {
            get { return fValue; }
        }
    }

    /// <summary>A colour channel in [0, 1]; it is also taken as an HSL component.</summary>
    public class NormalizedColorValue : HSLValue
    {
        public NormalizedColorValue(double value)
            : base(value)
        {
        }
    }

    /// <summary>Colour conversions between RGB and HSL (hue, saturation, lightness, each in [0, 1]).</summary>
    public static class ColorUtil
    {
        #region Public Methods

        /// <summary>The colour with the same hue and saturation and the given lightness (0 black, 1 white).</summary>
        public static Color ChangeLightness(Color color, double lightness)
        {
            double h, s, l;
            ConvertRGBtoHSL(color.R, color.G, color.B, out h, out s, out l);
            double r, g, b;
            ConvertHSLtoRGB(h, s, Math.Max(0.0, Math.Min(1.0, lightness)), out r, out g, out b);
            return Color.FromArgb(color.A, (byte)r, (byte)g, (byte)b);
        }

        /// <summary>True when the colour's brightness (Rec. 601 luma, 0 to 1) is below the threshold.</summary>
        public static bool IsDarker(this Color color, double threshold)
        {
            return (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255.0 < threshold;
        }

        public static byte ConvertNormalizedColorToByte(NormalizedColorValue value)
        {
            return (byte)Math.Round(value.Value * 255.0);
        }

        /// <summary>Converts HSL to RGB channels in 0..255, rounded to whole numbers.</summary>
        public static void ConvertHSLtoRGB(HSLValue h, HSLValue s, HSLValue l, out double r, out double g, out double b)
        {
            ConvertHSLtoRGB(h.Value, s.Value, l.Value, out r, out g, out b);
        }

        #endregion

        #region Private Methods

        private static void ConvertHSLtoRGB(double h, double s, double l, out double r, out double g, out double b)
        {
            if (s == 0.0)
            {
                r = g = b = Math.Round(l * 255.0);
                return;
            }
            double q = l < 0.5 ? l * (1.0 + s) : l + s - l * s;
            double p = 2.0 * l - q;
            r = Math.Round(HueToChannel(p, q, h + 1.0 / 3.0) * 255.0);
            g = Math.Round(HueToChannel(p, q, h) * 255.0);
            b = Math.Round(HueToChannel(p, q, h - 1.0 / 3.0) * 255.0);
        }

        private static double HueToChannel(double p, double q, double t)
        {
            if (t < 0.0)
            {
                t += 1.0;
            }
            if (t > 1.0)
            {
                t -= 1.0;
            }
            if (t < 1.0 / 6.0)
            {
                return p + (q - p) * 6.0 * t;
            }
            if (t < 0.5)
            {
                return q;
            }
            if (t < 2.0 / 3.0)
            {
                return p + (q - p) * (2.0 / 3.0 - t) * 6.0;
            }
            return p;
        }

        private static void ConvertRGBtoHSL(byte red, byte green, byte blue, out double h, out double s, out double l)
        {
            double r = red / 255.0, g = green / 255.0, b = blue / 255.0;
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            l = (max + min) / 2.0;
            if (delta == 0.0)
            {
                h = s = 0.0;
                return;
            }
            s = l > 0.5 ? delta / (2.0 - max - min) : delta / (max + min);
            if (max == r)
            {
                h = (g - b) / delta + (g < b ? 6.0 : 0.0);
            }
            else if (max == g)
            {
                h = (b - r) / delta + 2.0;
            }
            else
            {
                h = (r - g) / delta + 4.0;
            }
            h /= 6.0;
        }

        #endregion
    }
}
