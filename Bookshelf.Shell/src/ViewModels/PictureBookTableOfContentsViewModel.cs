/*
 * Builds the table of contents pane for a picture book, either as the outline tree or as a list of
 * search hits. Init stores the book once and hands its outline root to SetTableOfContentsRoot,
 * which disposes any previous root and calls Reset. ApplySearchTerms runs the book's search,
 * stores the result and also calls Reset. LoadNormal and LoadSearch fill RootItems from the
 * current root or search results, and LoadSectionList flattens the outline into a list of
 * locations. Item view models come from the IoC container and report their expansion changes back
 * to this pane.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class PictureBookTableOfContentsViewModel : TableOfContentsViewModel
    {
        private WVBKPictureBook fPictureBook;
        /// <summary>
        /// Current outline root; setting a new one disposes the old one, so this view model owns
        /// the node it is given.
        /// </summary>
        private WPDFOutlineNode fTableOfContentsRoot;
        /// <summary>
        /// Null when no search is active; HasSearchResults and BookHitCount both read this field.
        /// </summary>
        private WPictureBookSearchResults fSearchResults;

        public PictureBookTableOfContentsViewModel(ILogEx log, ImageResource imageResource)
            : base(log, imageResource)
        {
        }

        /// <summary>
        /// Later calls are ignored once a book is set, so the first book stays for the life of this
        /// view model.
        /// </summary>
        public void Init(WVBKPictureBook inBook)
        {
            // Only initialize if not already
            if (fPictureBook != null)
                return;

            fPictureBook = inBook;
            this.ShowPageNumbers = fPictureBook.HasPageNumbers;

            this.SetTableOfContentsRoot(inBook.GetOutlineRoot());
        }

        /// <summary>
        /// Disposes the previous root before taking the new one, so a caller must not keep using a
        /// root it passed in earlier. Reset rebuilds the tree from the new root, and Status is
        /// raised so bindings read it again.
        /// </summary>
        public void SetTableOfContentsRoot(WPDFOutlineNode inRoot)
        {
            if (fTableOfContentsRoot != null) fTableOfContentsRoot.Dispose();

            fTableOfContentsRoot = inRoot;
            this.Reset();

            NotifyOfPropertyChange(() => Status);
        }

        public override bool HasSearchResults
        {
            get { return fSearchResults != null; }
        }

        public override string ISBN
        {
            get { return fPictureBook.ISBN; }
        }

        public override WPictureBookSearchResults PictureBookSearchResults
        {
            get { return fSearchResults; }
        }

        public override int BookHitCount
        {
            // With an active search the count comes from the results; otherwise the base value is
            // used.
            get { return (fSearchResults != null) ? fSearchResults.CountResults() : base.BookHitCount; }
        }

        public WPictureBookSearchResults SearchResults
        {
            get
            {
                return fSearchResults;
            }
            set
            {
                // Raises a change only when the reference itself changes.
                if(fSearchResults != value)
                {
                    fSearchResults = value;
                    NotifyOfPropertyChange(() => SearchResults);
                }
            }
        }

        /// <summary>
        /// When the selected item is an outline item, its node's link is copied as text; any other
        /// selection goes to the base implementation. Clipboard errors are logged, not thrown.
        /// </summary>
        public override void CopyOutlineLink()
        {
            try
            {
                var ovm = CurrentItem as PictureBookTableOfContentsItemViewModel;

                if (ovm != null)
                {
                    Clipboard.SetData(DataFormats.Text, ovm.Data.GetCopyableURL());
                }
                else
                {
                    base.CopyOutlineLink();
                }
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }

        /// <summary>
        /// Null or empty terms clear the results; otherwise the book is searched with the terms'
        /// content. Either way the tree is rebuilt and Status is raised.
        /// </summary>
        protected override void ApplySearchTerms()
        {
            // Create a results object showing the hits the search terms.
            if ((SearchTerms == null) || SearchTerms.IsEmpty())
            {
                this.SearchResults = null;
            }
            else
            {
                this.SearchResults = fPictureBook.Search(SearchTerms.Content);
            }

            this.Reset();
            NotifyOfPropertyChange(() => Status);
        }

        /// <summary>
        /// Builds one root item per top-level outline node. A chapter node becomes a root item set
        /// up from the book and the node's location instead of wrapping the node. Any other role
        /// wraps the node directly and takes the pane's page-number setting. If an exception occurs
        /// it is logged, and the items built before it are still published, so the tree can be
        /// partial rather than empty.
        /// </summary>
        protected override void LoadNormal()
        {
            var items = new List<TreeItemViewModel>();

            try
            {
                if (fTableOfContentsRoot != null)
                {
                    foreach (WPDFOutlineNode node in fTableOfContentsRoot.Children)
                    {
                        TreeItemViewModel content = null;

                        if(node.GetRoleType() == WPDFOutlineRole.WPDFOutlineRoleChapter)
                        {
                            var chapter = IoC.Get<TableOfContentsRootItemViewModel>();
                            chapter.Init(fPictureBook, node.GetLocation());
                            content = chapter;
                        }
                        else
                        {
                            var child = IoC.Get<PictureBookTableOfContentsItemViewModel>();
                            child.Init(node);
                            child.ShowPage = this.ShowPageNumbers;
                            content = child;
                        }

                        content.IsExpandedChanged += this.OnTableOfContentsIsExpandedChanged;

                        items.Add(content);

                        // Top-level sections with children open at once, matching what the item
                        // class does for nested sections.
                        if (content.HasChildren && node.GetRoleType() == WPDFOutlineRole.WPDFOutlineRoleSection)
                        {
                            content.IsExpanded = true;
                        }
                   }
                }
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }

            this.RootItems = new ReadOnlyCollection<TreeItemViewModel>(items);
        }



        /// <summary>
        /// With no root, or a root without children, SectionList keeps whatever value it already
        /// had.
        /// </summary>
        protected override void LoadSectionList()
        {
            if ((fTableOfContentsRoot != null) && (fTableOfContentsRoot.Children.Count > 0))
            {
                var list = new List<OptionViewModel<BookLocation>>();
                LoadPageItems(list, fTableOfContentsRoot.Children);
                this.SectionList = new ReadOnlyCollection<OptionViewModel<BookLocation>>(list);
            }
        }

        /// <summary>
        /// Walks the outline depth first, in order. Pages, sections and chapters each add one
        /// option with their text and location. Only sections are recursed into, so nodes under a
        /// chapter or a page are not listed. Example: a section holding two pages yields three
        /// options, with the section first.
        /// </summary>
        private static void LoadPageItems(List<OptionViewModel<BookLocation>> list, IEnumerable<WPDFOutlineNode> items)
        {
            foreach (WPDFOutlineNode item in items)
            {
                if ((item.GetRoleType() == WPDFOutlineRole.WPDFOutlineRolePage) ||
                    (item.GetRoleType() == WPDFOutlineRole.WPDFOutlineRoleSection) ||
                    (item.GetRoleType() == WPDFOutlineRole.WPDFOutlineRoleChapter))
                {
                    var ovm = new OptionViewModel<BookLocation>(item.GetOutlineText(), item.GetLocation());
                    list.Add(ovm);
                }

                if (item.GetRoleType() == WPDFOutlineRole.WPDFOutlineRoleSection)
                {
                    LoadPageItems(list, item.Children);
                }
            }
        }

        /// <summary>
        /// Builds the search view from a content search over the book, the terms and the current
        /// results. Title rows and text rows get their own item types, and any other row type gets
        /// the general search item. Each item receives the book, its row, the page-number setting
        /// and the search terms. Errors are logged, and the partial list still goes to RootItems.
        /// </summary>
        protected override void LoadSearch()
        {
            var items = new List<TreeItemViewModel>();

            try
            {
                // The field is inherited from the base; a null result leaves the list empty.
                fSearchRoot = WContentSearchResults.Create(fPictureBook, SearchTerms, SearchResults);

                if (fSearchRoot != null)
                {
                    foreach (WContentSearchResultRow row in fSearchRoot.Results)
                    {
                        TableOfContentsSearchItemViewModel content = null;

                        if (row.Type == ContentResultType.Title)
                        {
                            content = IoC.Get<ToCTitleSearchItemViewModel>();
                        }
                        else if (row.Type == ContentResultType.Text)
                        {
                            content = IoC.Get<ToCTextSearchItemViewModel>();
                        }
                        else
                        {
                            content = IoC.Get<TableOfContentsSearchItemViewModel>();
                        }

                        if (content != null)
                        {
                            content.Init(fPictureBook, row);
                            content.ShowPage = ShowPageNumbers;
                            content.SearchTerms = this.SearchTerms;
                            content.IsExpandedChanged += this.OnTableOfContentsIsExpandedChanged;

                            items.Add(content);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }

            RootItems = new ReadOnlyCollection<TreeItemViewModel>(items);
        }
    }
}
