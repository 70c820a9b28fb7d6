namespace Bookshelf.Base
{
    using System.Collections.Generic;

    /// <summary>
    /// An RGB colour of the engine; the static setters hold the reading colours the book renderers draw with.
    /// </summary>
    public class WColor
    {
        #region private variables

        private static readonly Dictionary<string, WColor> fReadingColors = new Dictionary<string, WColor>();
        private static bool fInvertedColorMode;

        private readonly byte fR;
        private readonly byte fG;
        private readonly byte fB;

        #endregion

        public WColor(byte inR, byte inG, byte inB)
        {
            fR = inR;
            fG = inG;
            fB = inB;
        }

        public byte R
        {
            get { return fR; }
        }

        public byte G
        {
            get { return fG; }
        }

        public byte B
        {
            get { return fB; }
        }

        public System.Windows.Media.Color C
        {
            get { return System.Windows.Media.Color.FromRgb(fR, fG, fB); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as WColor;
            return other != null && other.fR == fR && other.fG == fG && other.fB == fB;
        }

        public override int GetHashCode()
        {
            return (fR << 16) | (fG << 8) | fB;
        }

        #region reading colours

        /// <summary>The reading colour set for a role ("BookText", "BookBack", "Highlight", ...), or null.</summary>
        internal static WColor ReadingColor(string inRole)
        {
            lock (fReadingColors)
            {
                WColor color;
                return fReadingColors.TryGetValue(inRole, out color) ? color : null;
            }
        }

        /// <summary>Whether the renderers draw light text on a dark page.</summary>
        internal static bool InvertedColorMode
        {
            get { return fInvertedColorMode; }
        }

        public static void SetInvertedColorMode(bool inInverted)
        {
            fInvertedColorMode = inInverted;
        }

        public static void SetUpSystemHighlightColors()
        {
            SetReadingColor("Highlight", System.Windows.SystemColors.HighlightColor);
            SetReadingColor("HighlightText", System.Windows.SystemColors.HighlightTextColor);
        }

        public static void SetBookTextColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("BookText", inColor);
        }

        public static void SetBookBackColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("BookBack", inColor);
        }

        public static void SetLinkTextColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("LinkText", inColor);
        }

        public static void SetFigureBackColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("FigureBack", inColor);
        }

        public static void SetFigureBorderColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("FigureBorder", inColor);
        }

        public static void SetBlockBackColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("BlockBack", inColor);
        }

        public static void SetBlockBorderColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("BlockBorder", inColor);
        }

        public static void SetBoxBackColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("BoxBack", inColor);
        }

        public static void SetBoxBorderColor(System.Windows.Media.Color inColor)
        {
            SetReadingColor("BoxBorder", inColor);
        }

        private static void SetReadingColor(string inRole, System.Windows.Media.Color inColor)
        {
            lock (fReadingColors)
            {
                fReadingColors[inRole] = new WColor(inColor.R, inColor.G, inColor.B);
            }
        }

        #endregion
    }
}
