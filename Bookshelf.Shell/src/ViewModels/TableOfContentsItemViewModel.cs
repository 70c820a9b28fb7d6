/*
 * Shared base for table of contents items. It adds a text colour that depends on whether the item
 * is a search hit, and requires each item to report a book location.
 */
using System.Windows;
using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Shell.Materials;
using JalreRio.Controls;
using JalreRio.Core;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    /// <summary>
    /// Abstract ViewModel for TOC items.
    /// </summary>
    public abstract partial class TableOfContentsItemViewModel : TreeItemViewModel
    {
        /// <summary>
        /// Search hits use the highlight colour with its lightness changed by the TocTitleDarken
        /// setting; other items use the fixed gray.
        /// </summary>
        public Color FontColor
        {
            get
            {
                if (this.IsSearchResult)
                {
                    return ColorUtil.ChangeLightness(SystemColors.HighlightColor, Settings.Default.TocTitleDarken);
                }

                return MaterialColors.Gray;
            }
        }

        public abstract BookLocation Location { get; }

        /// <summary>
        /// Defaults to false, so FontColor is gray unless a subclass returns true.
        /// </summary>
        public virtual bool IsSearchResult => false;
    }
}
