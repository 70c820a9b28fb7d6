/*
 * Presents a book's terms as a selectable list. Each TermItemViewModel holds only a manager and an
 * index, and asks the WTermsManager for its id, URL, text and search results on demand.
 * TermsListViewModel builds or extends the list up to the manager's TermsCount and runs searches
 * through SearchTermsAndDefinitions. It keeps one item selected and raises ShowTerm when the
 * selection changes. A term id passed to SetElementId is kept in fId until a load reaches the
 * matching item.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class TermItemViewModel : PropertyChangedBase
    {
        private readonly int fIdx;
        private readonly WTermsManager fMgr;

        private WSearchResults fSearchResults;

        private bool fIsSelected;

        public TermItemViewModel(WTermsManager mgr, int idx)
            : base()
        {
            fMgr = mgr;
            fIdx = idx;
        }

        // Manager Accessor
        public WTermsManager Manager
        {
            get
            {
                return fMgr;
            }
        }

        // Index Accessor
        public int ItemIndex
        {
            get
            {
                return fIdx;
            }
        }

        // Selected?
        public bool IsSelected
        {
            get
            {
                return fIsSelected;
            }
            set
            {
                if (value != fIsSelected)
                {
                    fIsSelected = value;
                    NotifyOfPropertyChange(() => IsSelected);
                }
            }
        }

        // Term/Definition
        public String GetBookUrl()
        {
            return fMgr.GetBookURL((uint)ItemIndex);
        }

        public int GetTermId()
        {
            return fMgr.GetTermID((uint)ItemIndex);
        }

        // Results
        public WSearchResults GetSearchResults()
        {
            // Each call disposes the results returned by the previous call before fetching new
            // ones, so callers must stop using an earlier result once they ask again.
            if (fSearchResults != null)
            {
                fSearchResults.Dispose();
            }

            fSearchResults = fMgr.GetSearchResults((uint)ItemIndex);
            return fSearchResults;
        }

        // To string
        public override string ToString()
        {
            // Falls back to the base ToString when no manager is set.
            if (fMgr != null)
            {
                return fMgr.GetTextDescription((uint)ItemIndex);
            }

            return base.ToString();
        }
    }

    public class TermsListViewModel : BookDataViewModel
    {
        private readonly ImageResource fImageResource;
        private ObservableCollection<TermItemViewModel> fItems;
        /// <summary>
        /// In show-all mode the list is filled by a search even when the search terms are empty,
        /// and incremental loads do not auto-select the first item.
        /// </summary>
        private bool fShowAllTerms;
        private String fISBN;

        private WTermsManager fMgr;
        public event EventHandler<EventArgs> ShowTerm;

        private TermItemViewModel fCurrentItem;

        /// <summary>
        /// Term id waiting to be selected; -1 means none is pending.
        /// </summary>
        private int fId;
        /// <summary>
        /// Set by ApplySearchTerms. In show-all mode it makes CurrentItem skip the next selection
        /// change.
        /// </summary>
        private bool fSearchApplied;

        public TermsListViewModel(ImageResource imageResource) : base()
        {
            fImageResource = imageResource;
            fISBN = String.Empty;
            fShowAllTerms = false;
            fId = -1;

            fItems = new ObservableCollection<TermItemViewModel>();
        }
        
        public void Init(WTermsManager inMgr)
        {
            TermsManager = inMgr;
        }

        // Init -- re: Pictures
        public void Init(WVBKPictureBook inBook)
        {
            // Switches to show-all mode for picture books. This overload sets no manager, so the
            // list stays empty until TermsManager is assigned.
            fISBN = inBook.ISBN;
            fShowAllTerms = true;
            fItems = new ObservableCollection<TermItemViewModel>();
        }

        // Tab Title
        public override String Title
        {
            get
            {
                return Resources.Terms;
            }
        }

        // Pub ID
        public override String ISBN
        {
            get
            {
                return fISBN;
            }
        }

        // Tab Icon
        public override ImageSource Icon
        {
            get
            {
                return fImageResource.TermTab;
            }
        }

        // Items?
        public bool HasTerms
        {
            get
            {
                return Items.Count > 0;
            }
        }

        // Selected Term
        public TermItemViewModel CurrentItem
        {
            get
            {
                return fCurrentItem;
            }
            set
            {
                // Null and unchanged values are ignored. The condition means "not show-all, or no
                // search just applied". In show-all mode the first change after ApplySearchTerms
                // is dropped and only clears fSearchApplied. For example, after a search with no
                // pending id, LoadList marks the first item IsSelected but leaves fCurrentItem
                // null and raises no ShowTerm. Accepted changes move IsSelected from the old item
                // to the new one, then raise ShowTerm.
                if (value != null && value != fCurrentItem)
                {
                    if (fShowAllTerms && !fSearchApplied || !fShowAllTerms)
                    {
                        if (fCurrentItem != null)
                        {
                            fCurrentItem.IsSelected = false;
                        }
                        fCurrentItem = value;
                        fCurrentItem.IsSelected = true;
                        NotifyShowTerm();
                    }
                    fSearchApplied = false;
                }
            }
        }

        // Items
        public ObservableCollection<TermItemViewModel> Items
        {
            get
            {
                return fItems;
            }
        }

        public WTermsManager TermsManager
        {
            get
            {
                return fMgr;
            }
            set
            {
                // Every assignment reloads the list, even with the same manager; null leaves the
                // list empty.
                fMgr = value;
                LoadList();
            }
        }

        // Status Field
        public override String Status
        {
            get
            {
                // Counts come from the list itself. With search terms entered, a one-item list
                // uses the singular search text.
                if (String.IsNullOrEmpty(SearchTerms.Content))
                {
                    if (Items.Count == 0)
                    {
                        return String.Empty;
                    }
                    if (Items.Count == 1)
                    {
                        return Resources.BookTermsStatus1;
                    }

                    return string.Format(Resources.BookTermsStatus2, Items.Count);
                }

                if (Items.Count == 1)
                {
                    return string.Format(Resources.BookTermsSearchStatus1, SearchTerms.Content);
                }

                return string.Format(Resources.BookTermsSearchStatus2, Items.Count, SearchTerms.Content);
            }
        }

        // Flush the List
        public void ClearList()
        {
            // In show-all mode the list is rebuilt immediately, so clearing there acts as a
            // reload.
            fItems.Clear();
            if (fShowAllTerms)
            {
                LoadList();
            }
            NotifyOfPropertyChange(() => Status);
        }

        // Set Terms List
        public void LoadListIncremental()
        {
            if (fMgr != null)
            {
                // Appends only the terms beyond those already listed: with 3 items and TermsCount
                // 5, indices 3 and 4 are added. The first item is auto-selected only when the list
                // started empty, terms exist, show-all is off and the pending id was not found.
                Boolean setSelection = fItems.Count == 0 && fMgr.TermsCount > 0 && !fShowAllTerms;

                for (uint i = (uint)fItems.Count; i < fMgr.TermsCount; i++)
                {
                    TermItemViewModel vm = new TermItemViewModel(fMgr, (int)i);
                    fItems.Add(vm);
                    if (vm.GetTermId() == fId)
                    {
                        setSelection = false;
                        if (!fShowAllTerms)
                        {
                            CurrentItem = vm;
                        }
                        fId = -1;
                    }
                }
                if (setSelection)
                {
                    CurrentItem = fItems[0];
                }
            }
            NotifyOfPropertyChange(() => Status);
        }

        // Term Setter
        public void SetElementId(Int32 inElementId)
        {
            fId = inElementId;
            // If no items are loaded yet, the id waits in fId for the next load. A match found
            // here is selected, but fId keeps its value.
            if (fId >= 0 && fItems.Count > 0)
            {
                foreach (TermItemViewModel vm in fItems)
                {
                    if (vm.GetTermId() == fId)
                    {
                        CurrentItem = vm;
                        return;
                    }
                }
            }
        }

        // Notify Term Change
        public void NotifyShowTerm()
        {
            if (ShowTerm != null)
            {
                ShowTerm(this, EventArgs.Empty);
            }
        }

        // Apply Search Terms
        protected override void ApplySearchTerms()
        {
            // The flag is set before reloading so that, in show-all mode, the CurrentItem setter
            // can recognise the reload's own selection.
            fSearchApplied = true;
            LoadList();

            NotifyOfPropertyChange(() => Status);
        }

        // Load Terms List
        private void LoadList()
        {
            fItems.Clear();
            fCurrentItem = null;

            if (fMgr != null)
            {
                // The manager is asked to search only when terms are entered or in show-all mode.
                // Otherwise the manager's current TermsCount terms are listed as they are.
                if (!String.IsNullOrEmpty(SearchTerms.Content) || fShowAllTerms)
                {
                    fMgr.SearchTermsAndDefinitions(SearchTerms.Content);
                }

                for (uint i = 0; i < fMgr.TermsCount; ++i)
                {
                    TermItemViewModel vm = new TermItemViewModel(fMgr, (int)i);
                    fItems.Add(vm);
                    if (vm.GetTermId() == fId)
                    {
                        fId = -1;
                        CurrentItem = vm;
                    }
                }

                // Without a pending-id match, the first item is selected as a fallback.
                if (fCurrentItem == null && fItems.Count > 0)
                {
                    fItems[0].IsSelected = true;
                    CurrentItem = fItems[0];
                }
            }

            NotifyOfPropertyChange(() => Status);
        }
    }
}
