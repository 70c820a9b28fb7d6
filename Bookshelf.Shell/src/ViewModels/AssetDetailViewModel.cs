/*
 * Wraps each entry of a book items manager, identified by its index, as a row for a detail list.
 * The base row converts its icon at construction, loads an annotation tooltip on demand, compares
 * rows through the manager by a named field, and calls a hook whenever search terms are assigned.
 * The highlight, level, figure and term rows keep their text as HighlightedText pieces. Through
 * that hook they mark the search terms in that text, or clear the marks when the terms are null.
 */
using System;
using Bookshelf.Base;
using JalreRio.Core;
using System.Windows;
using System.Windows.Media;
using Bookshelf.Core;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class AssetDetailItemViewModel : PropertyChangedBase
    {
        protected WSearchTerms fSearchTerms = null;
        protected ImageSource fIcon = null;
        /// <summary>
        /// Field name that makes CompareTo compare icons instead of results.
        /// </summary>
        const string Kind = "Kind";
        bool fIsSelected = false;
        WToolTip fOTooltip = null;

        public AssetDetailItemViewModel(WBookItemsManager mgr, int idx)
        {
            Manager = mgr;
            ItemIndex = idx;
            // The icon is converted once here and reused by every read of Icon.
            this.fIcon = ImageConvert.BitmapToBitmapSource(Manager.GetIcon((uint)ItemIndex));
        }

        public ImageSource Icon
        {
            get { return this.fIcon; }
        }

        public virtual Color ItemColor
        {
            get { return SystemColors.ControlColor; }
        }

        public WBookItemsManager Manager
        {
            get;
            private set;
        }

        public int ItemIndex
        {
            get;
            private set;
        }

        public bool IsSelected
        {
            get { return fIsSelected; }
            set
            {
                if (fIsSelected != value)
                {
                    this.fIsSelected = value;
                    NotifyOfPropertyChange(() => IsSelected);
                }
            }
        }

        public bool HasToolTip
        {
            // Reading this triggers the on-demand tooltip lookup in OToolTip.
            get { return null != OToolTip; }
        }

        public string OToolTipText
        {
            // Expects a tooltip to exist; check HasToolTip first, since OToolTip can be null.
            get { return OToolTip.GetText(); }
        }

        public WToolTip OToolTip
        {
            get
            {
                // Only a found tooltip is cached. When the item has no annotation, null is
                // returned without caching, so each later read asks the manager again.
                if (fOTooltip == null)
                {
                    WAnnotation a = Manager.GetAnnotation((uint)ItemIndex);
                    if (a == null)
                    {
                        return null;
                    }
                    this.fOTooltip = a.OToolTip;
                }
                return this.fOTooltip;
            }
        }

        public int CompareTo(AssetDetailItemViewModel other, string field)
        {
            int result;
            // Any field other than "Kind" compares by result, e.g. "Title" and "" both go to
            // CompareResult.
            if (field.Equals(Kind))
            {
                result = Manager.CompareIcon((uint)ItemIndex, (uint)other.ItemIndex);
            }
            else
            {
                result = Manager.CompareResult((uint)ItemIndex, (uint)other.ItemIndex);
            }
            return result;
        }

        public override string ToString()
        {
            if (Manager != null)
            {
                // Falls back to the default type name only when there is no manager.
                return Manager.GetItemText((uint)ItemIndex);
            }
            return base.ToString();
        }

        public WSearchTerms SearchTerms
        {
            // Readable only by subclasses; the public setter runs the hook every time, even when
            // the same value is set again.
            protected get
            {
                return fSearchTerms;
            }
            set
            {
                fSearchTerms = value;
                OnSearchTermsChanged();
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to apply or clear highlighting.
        /// </summary>
        protected virtual void OnSearchTermsChanged()
        {
        }
    }

    public class AssetDetailHighlightItemViewModel : AssetDetailItemViewModel
    {
        WAnnotation fHighlight = null;
        /// <summary>
        /// Stays null when the annotation has no note, so every use of it is guarded by HasNote.
        /// </summary>
        HighlightedText fNoteText = null;
        HighlightedText fSelectedText = null;

        public AssetDetailHighlightItemViewModel(WBookItemsManager mgr, int idx)
            : base(mgr, idx)
        {
            fHighlight = Manager.GetAnnotation((uint)ItemIndex);
            fNoteText = null;
            if (fHighlight.HasNote)
            {
                fNoteText = new HighlightedText(fHighlight.NoteText);
            }
            fSelectedText = new HighlightedText(fHighlight.SelectedText);
            // Assigning null runs OnSearchTermsChanged, which clears highlights. It must come
            // after the texts are created, because the hook dereferences them.
            SearchTerms = null;
        }

        public HighlightedText NoteText
        {
            get { return fNoteText; }
        }

        public HighlightedText SelectedText
        {
            get { return fSelectedText; }
        }

        public override Color ItemColor
        {
            get
            {
                // The row takes the marker's highlight color instead of the base's system control
                // color.
                return this.fHighlight.Marker.HighlightColor.C;
            }
        }

        protected override void OnSearchTermsChanged()
        {
            if (SearchTerms == null)
            {
                if (fHighlight.HasNote)
                    fNoteText.ClearHighlights();
                fSelectedText.ClearHighlights();
                return;
            }
            if (fHighlight.HasNote)
                fNoteText.Highlight(SearchTerms.TermsList);
            fSelectedText.Highlight(SearchTerms.TermsList);
        }
    }

    public class AssetDetailLevelItemViewModel : AssetDetailItemViewModel
    {
        HighlightedText fItemText = null;

        public AssetDetailLevelItemViewModel(WBookItemsManager mgr, int idx)
            : base(mgr, idx)
        {
            this.fItemText = new HighlightedText(Manager.GetItemText((uint)ItemIndex));
            // Same ordering as the highlight row: the text is built first so the hook can clear
            // it.
            SearchTerms = null;
        }

        public HighlightedText ItemText
        {
            get { return fItemText; }
        }

        protected override void OnSearchTermsChanged()
        {
            if (SearchTerms == null)
            {
                fItemText.ClearHighlights();
                return;
            }
            fItemText.Highlight(SearchTerms.TermsList);
        }
    }

    public class AssetDetailFigureItemViewModel : AssetDetailItemViewModel
    {
        IFigure fFigure = null;
        HighlightedText fTitle = null;
        HighlightedText fCaption = null;

        public AssetDetailFigureItemViewModel(WBookItemsManager mgr, int idx)
            : base(mgr, idx)
        {
            fFigure = Manager.GetFigure((uint)ItemIndex);
            fTitle = new HighlightedText(fFigure.Title);
            // The caption comes from the item text, while the title comes from the figure itself.
            fCaption = new HighlightedText(Manager.GetItemText((uint)ItemIndex));
        }

        public HighlightedText FigureTitle
        {
            get { return fTitle; }
        }

        public HighlightedText FigureCaption
        {
            get { return fCaption; }
        }

        public ImageSource FigureImage
        {
            // Converts the thumbnail again on every read rather than caching it.
            get { return ImageConvert.BitmapToBitmapSource(fFigure.Thumbnail); }
        }

        protected override void OnSearchTermsChanged()
        {
            if (SearchTerms == null)
            {
                fTitle.ClearHighlights();
                fCaption.ClearHighlights();
                return;
            }
            fTitle.Highlight(SearchTerms.TermsList);
            fCaption.Highlight(SearchTerms.TermsList);
        }

    }

    public class AssetDetailTermItemViewModel : AssetDetailItemViewModel
    {
        HighlightedText fTermText = null;

        public AssetDetailTermItemViewModel(WBookItemsManager mgr, int idx)
            : base(mgr, idx)
        {
            // Unlike the highlight and level rows, no SearchTerms assignment is made here, so the
            // hook first runs when terms are set from outside.
            fTermText = new HighlightedText(Manager.GetItemText((uint)ItemIndex));
        }

        public HighlightedText TermText
        {
            get { return fTermText; }
        }

        protected override void OnSearchTermsChanged()
        {
            if (SearchTerms == null)
            {
                fTermText.ClearHighlights();
                return;
            }
            fTermText.Highlight(SearchTerms.TermsList);
        }
    }
}
