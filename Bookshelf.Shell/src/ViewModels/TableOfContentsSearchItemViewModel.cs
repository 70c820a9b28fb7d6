/*
 * Builds one node of a content-search result tree from a WContentSearchResultRow. Init copies the
 * row's title, icon and text, and either loads children at once or leaves a placeholder for
 * LoadChildren to replace on demand. LoadChildren resolves a node type per child row through IoC
 * and copies ShowPage, ShowOutline and SearchTerms down to each child. Later changes to these
 * properties are pushed through loaded children, and setting SearchTerms re-highlights the node's
 * text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using System.Linq.Expressions;
using Bookshelf.Base;
using Bookshelf.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
    public class TableOfContentsSearchItemViewModel : TreeItemViewModel
    {
        protected readonly ILogEx fLog;

        protected WContentSearchResultRow fRow;
        protected WSearchTerms fSearchTerms;

        private bool fShowPage;
        private bool fShowOutline;
        private ImageSource fIcon;
        
        protected HighlightedText fText;
        


        public TableOfContentsSearchItemViewModel(ILogEx log)
        {
            fLog = log;
            fText = null;
        }

        /// <summary>
        /// The book argument is unused; this overload starts a root node with no parent.
        /// </summary>
        public virtual void Init(IBook inBook, WContentSearchResultRow row)
        {
            Init(row, null);
        }
        /// <summary>
        /// A node is initialized at most once: a second call returns while fRow is set.
        /// </summary>
        public virtual void Init(WContentSearchResultRow row, TableOfContentsSearchItemViewModel parent)
        {
            if (fRow != null)
            {
                return;
            }

            Init(parent);
            fRow = row;

            fTitle = row.TitleText;
            if (fRow.HasChildren)
            {
                Children.Add(TreeItemViewModel.Placeholder);
                // Small sets load at once and expand: 24 children load now, while 25 or more keep
                // the placeholder for lazy loading. Children loaded here receive ShowPage,
                // ShowOutline and SearchTerms at their default values at this point, and later
                // setters update them.
                if(fRow.Children.Count < 25)
                {
                    LoadChildren();
                    IsExpanded = true;
                }
            }

            Icon = ImageConvert.BitmapToBitmapSource((Bitmap)fRow.Icon);

            // Rows without text leave fText null, and OnSearchTermsChanged then skips
            // highlighting.
            if (fRow != null && !String.IsNullOrEmpty(fRow.Text))
            {
                fText = new HighlightedText(fRow.Text);
            }
        }

        /// <summary>
        /// Adds the page number to the base title when the row has one, choosing between two format
        /// resources.
        /// </summary>
        public override string Title
        {
            get
            {
                if (HasPage)
                {
                    return String.Format(Resources.ContentSearchResultLabelWithPage, base.Title, Page);
                }
                    
                return String.Format(Resources.ContentSearchResultLabelNoPage, base.Title);
            }
            set
            {
                base.Title = value;
            }
        }
        public WContentSearchResultRow Data
        {
            get { return fRow; }
        }
        public string Page
        {
            get { return fRow != null ? fRow.PageNumberText : String.Empty; }
        }
        public bool HasPage { get { return !String.IsNullOrEmpty(Page); } }

        public bool ShowPage
        {
            get { return fShowPage && HasPage; }
            set
            {
                // Changed only when this row has a page; children are visited only after they have
                // been loaded.
                if (fShowPage != value && HasPage)
                {
                    fShowPage = value;
                    NotifyOfPropertyChange(() => ShowPage);
                    if (!HasPlaceholder)
                    {
                        foreach (TableOfContentsSearchItemViewModel item in Children)
                        {
                            item.ShowPage = fShowPage;
                        }
                    }
                }
            }
        }
        public bool ShowOutline
        {
            get { return fShowOutline; }
            set
            {
                if (fShowOutline != value)
                {
                    fShowOutline = value;

                    NotifyOfPropertyChange(() => ShowOutline);
                    if (!HasPlaceholder)
                    {
                        foreach (TableOfContentsSearchItemViewModel item in Children)
                        {
                            item.ShowOutline = fShowOutline;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to BookLocation.NoLocation while Init has not run.
        /// </summary>
        public virtual BookLocation Location
        {
            get { return Data != null ? Data.Location : BookLocation.NoLocation; }
        }

        
        /// <summary>
        /// Replaces the placeholder, or any earlier children, with one node per child row.
        /// BookTitle rows get ToCTitleSearchItemViewModel, Text rows get ToCTextSearchItemViewModel
        /// and other rows get the base type. Each child forwards IsExpandedChanged to this node's
        /// notifier. An exception is logged, which can leave Children partly filled.
        /// </summary>
        public override void LoadChildren()
        {
            try
            {
                if (fRow.HasChildren)
                {
                    Children.Clear();

                    foreach (WContentSearchResultRow row in fRow.Children)
                    {
                        TableOfContentsSearchItemViewModel searchItemViewModel = null;
                        if (row.Type == ContentResultType.BookTitle)
                        {
                            searchItemViewModel = IoC.Get<ToCTitleSearchItemViewModel>();
                        }
                        else if (row.Type == ContentResultType.Text)
                        {
                            searchItemViewModel = IoC.Get<ToCTextSearchItemViewModel>();
                        }
                        else
                        {
                            searchItemViewModel = IoC.Get<TableOfContentsSearchItemViewModel>();
                        }
                        if (searchItemViewModel != null)
                        {
                            searchItemViewModel.Init(row, this);
                            searchItemViewModel.ShowPage = ShowPage;
                            searchItemViewModel.ShowOutline = ShowOutline;
                            searchItemViewModel.SearchTerms = SearchTerms;
                            searchItemViewModel.IsExpandedChanged += NotifyIsExpandedChanged;

                            Children.Add(searchItemViewModel);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }

        public ImageSource Icon
        {
            get { return fIcon; }
            set
            {
                if (Equals(value, fIcon))
                {
                    return;
                }

                fIcon = value;
                NotifyOfPropertyChange(() => Icon);
            }
        }
        public virtual HighlightedText Text { get { return fText; } }

        public ContentResultType Type
        {
            // (ContentResultType)(-1) marks a node that has no row yet; the value need not match
            // any defined member.
            get { return fRow != null ? fRow.Type : (ContentResultType) (-1); }
        }

        public WSearchTerms SearchTerms
        {
            // The getter is protected. The setter pushes the value to every search-item child
            // first, then refreshes this node's own highlights.
            protected get { return fSearchTerms; }
            set
            {
                fSearchTerms = value;

                foreach (TableOfContentsSearchItemViewModel child in Children.OfType<TableOfContentsSearchItemViewModel>())
                {
                    child.SearchTerms = value;
                }

                OnSearchTermsChanged();
            }
        }
        /// <summary>
        /// A null SearchTerms clears highlights; otherwise every entry in TermsList is highlighted
        /// in the row text.
        /// </summary>
        protected virtual void OnSearchTermsChanged()
        {
            if(fRow != null && fText != null)
            {
                if (SearchTerms == null)
                {
                    fText.ClearHighlights();
                }
                else
                {
                    fText.Highlight(SearchTerms.TermsList);
                }
            }
        }
    }

    /// <summary>
    /// Adds no behavior over the base class; the distinct type lets LoadChildren resolve BookTitle
    /// rows separately.
    /// </summary>
    public class ToCTitleSearchItemViewModel : TableOfContentsSearchItemViewModel
    {
        public ToCTitleSearchItemViewModel(ILogEx log) : base(log)
        {
        }

        protected override void OnSearchTermsChanged()
        {
            base.OnSearchTermsChanged();
           
        }

    }

    /// <summary>
    /// Adds no behavior over the base class; LoadChildren resolves this type for rows of type Text.
    /// </summary>
    public class ToCTextSearchItemViewModel : TableOfContentsSearchItemViewModel
    {
        
        public ToCTextSearchItemViewModel(ILogEx log) : base(log)
        {
        }

        protected override void OnSearchTermsChanged()
        {
            base.OnSearchTermsChanged();
        }
    }

}
