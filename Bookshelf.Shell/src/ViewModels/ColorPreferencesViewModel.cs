using Caliburn.Micro;

using Bookshelf.Base;
using Bookshelf.Shell.Events;

using Res = Bookshelf.Shell.Properties.Resources;
using System.Windows;
using System.Windows.Media;

namespace Bookshelf.Shell.ViewModels
{
    /// <summary>
    /// Preference page for the book colors. The properties hold the values being edited, and Save
    /// copies only the changed ones back to the preferences.
    /// </summary>
    public class ColorPreferencesViewModel : PreferencePageViewModel
    {
        #region Fields

        readonly ColorChooser fColorChooser;
        private readonly ImageResource fImageResource;
        private readonly IEventAggregator fEventAggregator;
        /// <summary>
        /// Set by any Change method when the dialog returns a color, and read by Save to skip all
        /// work when nothing was picked.
        /// </summary>
        bool fAColorChanged;

        #endregion

        #region Constructors

        public ColorPreferencesViewModel(IEventAggregator eventAggregator, ColorChooser colorChooser, ImageResource imageResource, WViewerPrefs prefs)
            : base(prefs)
        {
            fEventAggregator = eventAggregator;
            fColorChooser = colorChooser;
            fImageResource = imageResource;

            Image = fImageResource.Colors32;
            Label = Res.Colors;
        }

        #endregion

        #region Properties

        public Color PageTextColor { get; set; }
        public Color PageBackgroundColor { get; set; }
        public Color LinkTextColor { get; set; }
        public Color FigureBackgroundColor { get; set; }
        public Color FigureBorderColor { get; set; }
        public Color BlockQuoteBackgroundColor { get; set; }
        public Color BlockQuoteBorderColor { get; set; }
        public Color FeatureBoxBackgroundColor { get; set; }
        public Color FeatureBoxBorderColor { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// base.Load runs first, then every edited color is reset to its stored preference. Any
        /// earlier unsaved picks are discarded.
        /// </summary>
        public override void Load()
        {
            base.Load();

            PageTextColor = fPrefs.BookTextColor;
            PageBackgroundColor = fPrefs.BookBackgroundColor;
            LinkTextColor = fPrefs.LinkTextColor;
            FigureBackgroundColor = fPrefs.FigureBackColor;
            FigureBorderColor = fPrefs.FigureBorderColor;
            BlockQuoteBackgroundColor = fPrefs.BlockBackColor;
            BlockQuoteBorderColor = fPrefs.BlockBorderColor;
            FeatureBoxBackgroundColor = fPrefs.BoxBackColor;
            FeatureBoxBorderColor = fPrefs.BoxBorderColor;
        }

        public override void Save()
        {
            base.Save();

            // Nothing is written or published unless a Change method has accepted a dialog result.
            // Load never clears this flag, so once set it stays set for this instance.
            if (!fAColorChanged)
            {
                return;
            }

            // This is read once, so every color below is handled under the same contrast mode.
            bool highContrast = SystemParameters.HighContrast;

            // Only colors that differ from the stored preference are written, so unchanged ones
            // are skipped even when the flag is set.
            if (!fPrefs.BookTextColor.Equals(PageTextColor))
            {
                // Under high contrast the choice is still stored in the preferences, but WColor is
                // not updated.
                if (!highContrast)
                {
                    WColor.SetBookTextColor(PageTextColor);
                }
                fPrefs.BookTextColor = PageTextColor;
            }
            if (!fPrefs.BookBackgroundColor.Equals(PageBackgroundColor))
            {
                if (!highContrast)
                {
                    WColor.SetBookBackColor(PageBackgroundColor);
                }
                fPrefs.BookBackgroundColor = PageBackgroundColor;
            }
            if (!fPrefs.LinkTextColor.Equals(LinkTextColor))
            {
                if (!highContrast)
                {
                    WColor.SetLinkTextColor(LinkTextColor);
                }
                fPrefs.LinkTextColor = LinkTextColor;
            }
            if (!fPrefs.FigureBackColor.Equals(FigureBackgroundColor))
            {
                if (!highContrast)
                {
                    WColor.SetFigureBackColor(FigureBackgroundColor);
                }
                fPrefs.FigureBackColor = FigureBackgroundColor;
            }
            if (!fPrefs.FigureBorderColor.Equals(FigureBorderColor))
            {
                if (!highContrast)
                {
                    WColor.SetFigureBorderColor(FigureBorderColor);
                }
                fPrefs.FigureBorderColor = FigureBorderColor;
            }
            if (!fPrefs.BlockBackColor.Equals(BlockQuoteBackgroundColor))
            {
                if (!highContrast)
                {
                    WColor.SetBlockBackColor(BlockQuoteBackgroundColor);
                }
                fPrefs.BlockBackColor = BlockQuoteBackgroundColor;
            }
            if (!fPrefs.BlockBorderColor.Equals(BlockQuoteBorderColor))
            {
                if (!highContrast)
                {
                    WColor.SetBlockBorderColor(BlockQuoteBorderColor);
                }
                fPrefs.BlockBorderColor = BlockQuoteBorderColor;
            }
            if (!fPrefs.BoxBackColor.Equals(FeatureBoxBackgroundColor))
            {
                if (!highContrast)
                {
                    WColor.SetBoxBackColor(FeatureBoxBackgroundColor);
                }
                fPrefs.BoxBackColor = FeatureBoxBackgroundColor;
            }
            if (!fPrefs.BoxBorderColor.Equals(FeatureBoxBorderColor))
            {
                if (!highContrast)
                {
                    WColor.SetBoxBorderColor(FeatureBoxBorderColor);
                }
                fPrefs.BoxBorderColor = FeatureBoxBorderColor;
            }

            // This is published once, after all stores, and also when the flag is set but no color
            // differs.
            fEventAggregator.Publish(new BookColorChangedEvent());
        }
        #endregion

        #region Public methods

        /// <summary>
        /// The current color is passed to the chooser as its starting value. The Change methods
        /// below all follow this pattern.
        /// </summary>
        public void ChangePageTextColor()
        {
            var color = fColorChooser.ShowDialog(PageTextColor);
            // A null result leaves the color and the changed flag as they were.
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            // FromRgb always gives alpha 255, so any alpha from the chooser is dropped. For
            // example, a pick with A=128, R=10, G=20, B=30 is kept as A=255, R=10, G=20, B=30.
            PageTextColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            // The color properties are plain auto-properties, so the view only learns of the new
            // value through this call.
            NotifyOfPropertyChange(() => PageTextColor);
        }

        public void ChangePageBackgroundColor()
        {
            var color = fColorChooser.ShowDialog(PageBackgroundColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            PageBackgroundColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => PageBackgroundColor);
        }

        public void ChangeLinkTextColor()
        {
            var color = fColorChooser.ShowDialog(LinkTextColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            LinkTextColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => LinkTextColor);
        }

        public void ChangeFigureBackgroundColor()
        {
            var color = fColorChooser.ShowDialog(FigureBackgroundColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            FigureBackgroundColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => FigureBackgroundColor);
        }

        public void ChangeFigureBorderColor()
        {
            var color = fColorChooser.ShowDialog(FigureBorderColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            FigureBorderColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => FigureBorderColor);
        }

        public void ChangeBlockQuoteBackgroundColor()
        {
            var color = fColorChooser.ShowDialog(BlockQuoteBackgroundColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            BlockQuoteBackgroundColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => BlockQuoteBackgroundColor);
        }

        public void ChangeBlockQuoteBorderColor()
        {
            var color = fColorChooser.ShowDialog(BlockQuoteBorderColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            BlockQuoteBorderColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => BlockQuoteBorderColor);
        }

        public void ChangeFeatureBoxBackgroundColor()
        {
            var color = fColorChooser.ShowDialog(FeatureBoxBackgroundColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            FeatureBoxBackgroundColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => FeatureBoxBackgroundColor);
        }

        public void ChangeFeatureBoxBorderColor()
        {
            var color = fColorChooser.ShowDialog(FeatureBoxBorderColor);
            if (color == null)
            {
                return;
            }

            fAColorChanged = true;
            FeatureBoxBorderColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            NotifyOfPropertyChange(() => FeatureBoxBorderColor);
        }

        #endregion
    }
}
