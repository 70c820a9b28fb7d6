/*
 * Keeps a book's table-of-contents tree and its flat chapter list in step with a reading location
 * that moves in both directions. Incoming locations arrive through the SetLocation overloads and
 * are stored in fSyncLocation. SyncCurrentSectionToLocation and SyncCurrentItemToLocation then
 * walk the ordered items and select the closest entry at or before that location. Selections made
 * in the tree or the chapter list go the other way: they store a new fSyncLocation and raise
 * TableOfContentsLocationChanged or SectionLocationChanged. fSyncAction, fIgnoreNextSelection and
 * the timed fSyncBlocked flag keep these two directions from feeding each other. Subclasses fill
 * RootItems and SectionList through LoadNormal, LoadSearch and LoadSectionList, which Reset calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class TableOfContentsViewModel : BookDataViewModel
    {
        protected readonly ILogEx fLog;
        protected readonly ImageResource fImageResource;

        /// <summary>
        /// Holds the search result root while results are shown. SyncCurrentItemToLocation uses
        /// search matching when this is set and tree walking when it is null. Reset clears it
        /// before reloading.
        /// </summary>
        protected WContentSearchResults fSearchRoot;

        /// <summary>
        /// The location shared by both sync directions. SetLocation writes it for incoming
        /// locations, and the two Set...SyncLocation methods write it for user selections.
        /// NoLocation means there is nothing to sync to.
        /// </summary>
        private BookLocation fSyncLocation;
        /// <summary>
        /// True while sync code is changing the selection. SetTableOfContentsSyncLocation and
        /// SetSectionSyncLocation check it, so selections made by the code itself are not reported
        /// back out as user moves.
        /// </summary>
        private bool fSyncAction;

        // the ignoreNextSelection flag is needed due to the delay in having
        // the UI process the sync location for the new tree model object
        private bool fIgnoreNextSelection;

        // the fSyncBlocked flag is needed to prevent the UI feedback loop
        // created by the delay in having the UI process the sync location
        // for the new tree model object and having the existing tree view
        // model set a new sync location based on the delayed change of the tree model

        private bool fSyncBlocked;
        /// <summary>
        /// Each tick clears fSyncBlocked. SetTableOfContentsSyncLocation restarts the timer, so
        /// SetLocation ignores incoming locations until the next tick, at most 500 ms after the
        /// last tree selection.
        /// </summary>
        private readonly DispatcherTimer fSyncBlockResetTimer;

        /// <summary>
        /// Only subclasses construct it, and they supply the loading overrides. The collections
        /// start empty so that Status and the section checks have lists to read before the first
        /// load.
        /// </summary>
        protected TableOfContentsViewModel(ILogEx log, ImageResource imageResource) : base()
        {
            fLog = log;
            fImageResource = imageResource;

            fSyncLocation = BookLocation.NoLocation;

            fSyncBlockResetTimer = new DispatcherTimer();
            fSyncBlockResetTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            fSyncBlockResetTimer.Tick += OnSyncBlockResetTimerTick;

            fRootItems = new ReadOnlyCollection<TreeItemViewModel>(new List<TreeItemViewModel>());
            fSectionList = new ReadOnlyCollection<OptionViewModel<BookLocation>>(new List<OptionViewModel<BookLocation>>());

            // Builds the two copy entries of the context menu once; they call back into
            // CopyOutlineTitle and CopyOutlineLink.
            RefreshContextItems();
        }

        // Event Handling.
        public event EventHandler<EventArgs> TableOfContentsLocationChanged;
        public event EventHandler<EventArgs> SectionLocationChanged;

        // Cleanup
        public override void FreeResources()
        {
            // Unhooks the tick handler so the timer's Tick event no longer holds a delegate to
            // this instance. RootItems reads null after this.
            fSyncBlockResetTimer.Tick -= OnSyncBlockResetTimerTick;
            fRootItems = null;
            base.FreeResources();
        }

        private void OnSyncBlockResetTimerTick(Object sender, EventArgs e)
        {
            fSyncBlocked = false;
        }

        // Copying Clipboard
        public void CopyOutlineTitle()
        {
            // Copies the selected item's Title, or the search item's TitleText when the title is
            // empty; nothing is copied when neither applies. Clipboard failures are logged instead
            // of thrown.
            try
            {
                if (CurrentItem == null)
                {
                    return;
                }

                if (!String.IsNullOrEmpty(CurrentItem.Title))
                {
                    Clipboard.SetData(DataFormats.Text, CurrentItem.Title);
                }
                else
                {
                    TableOfContentsSearchItemViewModel vm = CurrentItem as TableOfContentsSearchItemViewModel;
                    if (vm != null)
                    {
                        Clipboard.SetData(DataFormats.Text, vm.Data.TitleText);
                    }
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Only search-result items carry a copyable URL, so plain tree items copy nothing.
        /// Subclasses may override this.
        /// </summary>
        public virtual void CopyOutlineLink()
        {
            try
            {
                TableOfContentsSearchItemViewModel vm = CurrentItem as TableOfContentsSearchItemViewModel;
                if (vm != null)
                {
                    Clipboard.SetData(DataFormats.Text, vm.Data.CopyableURL);
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        // Prev Section
        public bool CanPrevSection
        {
            get
            {
                // IndexOf returns -1 when the current section is not in the list. That fails the
                // index > 0 test, so both the first section and an unknown one give false.
                if (fCurrentSection != null &&
                    fSectionList != null && fSectionList.Count > 0)
                {
                    int index = fSectionList.IndexOf(fCurrentSection);
                    if (index > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void PrevSection()
        {
            if (fCurrentSection == null ||
                fSectionList == null || fSectionList.Count <= 0)
            {
                return;
            }

            // Moves back one entry through the CurrentSection setter, which then resyncs the tree
            // and may raise SectionLocationChanged.
            int idx = fSectionList.IndexOf(fCurrentSection);
            if (idx > 0)
            {
                CurrentSection = fSectionList[idx - 1];
            }
        }

        // Next Section
        public bool CanNextSection
        {
            get
            {
                if (fCurrentSection != null &&
                    fSectionList != null && fSectionList.Count > 0)
                {
                    int index = fSectionList.IndexOf(fCurrentSection);
                    // True only when a following section exists. With 4 sections, indices 0 to 2
                    // pass, while index 3 or -1 fails.
                    if (index >= 0 && index < fSectionList.Count - 1)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public void NextSection()
        {
            if (fCurrentSection == null ||
                fSectionList == null || fSectionList.Count <= 0)
            {
                return;
            }

            int idx = fSectionList.IndexOf(fCurrentSection);
            if (idx >= 0 && idx < fSectionList.Count - 1)
            {
                // Goes through the setter, as PrevSection does, so the tree follows the new
                // chapter.
                CurrentSection = fSectionList[idx + 1];
            }
        }

        // Paging
        public BookLocation GetNextSectionLocation()
        {
            // Returns the next section's start without changing the selection. NoLocation means
            // there is no next section, which includes the case where the current one is last or
            // missing from the list.
            BookLocation loc = BookLocation.NoLocation;
            if (fCurrentSection != null &&
                fSectionList != null && fSectionList.Count > 0)
            {
                int index = fSectionList.IndexOf(fCurrentSection);
                if (index >= 0 && index < fSectionList.Count - 1)
                {
                    loc = fSectionList[index + 1].GetValue();
                }
            }

            return loc;
        }

        public BookLocation GetPrevSectionLocation()
        {
            // Mirror of GetNextSectionLocation: returns NoLocation when the current section is the
            // first one or is not in the list.
            BookLocation loc = BookLocation.NoLocation;
            if (fCurrentSection != null &&
                fSectionList != null && fSectionList.Count > 0)
            {
                int index = fSectionList.IndexOf(fCurrentSection);
                if (index > 0)
                {
                    loc = fSectionList[index - 1].GetValue();
                }
            }

            return loc;
        }

        // ViewModel Properties and Commands

        // Context Items
        private ReadOnlyCollection<MenuItemViewModel> fContextItems;

        /// <summary>
        /// The setter is private, and RefreshContextItems is its only writer.
        /// </summary>
        public ReadOnlyCollection<MenuItemViewModel> ContextItems
        {
            get
            {
                return fContextItems;
            }
            private set
            {
                if (fContextItems != value)
                {
                    fContextItems = value;
                    NotifyOfPropertyChange(() => ContextItems);
                }
            }
        }

        // Tab Title
        public override String Title
        {
            get
            {
                return Resources.Contents;
            }
        }

        // Tab Icon
        public override System.Windows.Media.ImageSource Icon
        {
            get
            {
                return fImageResource.ChapterTab;
            }
        }

        // Status Field
        public override String Status
        {
            get
            {
                // Without search terms the count comes from the tree. One root item is left out of
                // the count, so 5 root items report 4, and exactly 2 root items use the
                // single-entry text. With search terms the base status is shown until fSearchRoot
                // is set; after that the hit count comes from BookHitCount.
                if (String.IsNullOrEmpty(SearchTerms.Content))
                {
                    if (RootItems.Count == 2) // empty title
                    {
                        return Resources.BookTOCStatus1;
                    }

                    return string.Format(Resources.BookTOCStatus2, RootItems.Count - 1);
                }

                if (fSearchRoot == null)
                {
                    return base.Status;
                }

                if (BookHitCount == 1)
                {
                    return string.Format(Resources.BookTOCSearchStatus1, SearchTerms.Content);
                }

                return string.Format(Resources.BookTOCSearchStatus2, BookHitCount, SearchTerms.Content);
            }
        }

        // Root Tree View Items
        private ReadOnlyCollection<TreeItemViewModel> fRootItems;

        public ReadOnlyCollection<TreeItemViewModel> RootItems
        {
            get
            {
                return fRootItems;
            }
            protected set
            {
                if (fRootItems == value)
                {
                    return;
                }
                fRootItems = value;
                NotifyOfPropertyChange(() => RootItems);
            }
        }

        // Current Selected Tree View Item
        private TreeItemViewModel fCurrentItem;

        public TreeItemViewModel CurrentItem
        {
            get
            {
                return fCurrentItem;
            }
            set
            {
                // A pending ignore flag consumes exactly one assignment: the UI echoing a
                // selection the code made earlier. If no item was current yet, the value is taken
                // quietly, without notification. Otherwise the UI's value is dropped and
                // SyncLocation reselects the item for fSyncLocation.
                if (fIgnoreNextSelection)
                {
                    fIgnoreNextSelection = false;

                    if (fCurrentItem != value)
                    {
                        if (fCurrentItem == null)
                        {
                            fCurrentItem = value; // the first time the model is set
                        }
                        else
                        {
                            SyncLocation();
                        }
                    }
                }
                else if (fCurrentItem != value)
                {
                    // A genuine user selection. After notifying, it pushes the item's location out
                    // through SetTableOfContentsSyncLocation. If the item was flagged
                    // CollapedOnSelection, that flag is cleared instead and no location is sent.
                    fCurrentItem = value;
                    NotifyOfPropertyChange(() => CurrentItem);

                    if (value != null && value.CollapedOnSelection)
                    {
                        value.CollapedOnSelection = false;
                    }
                    else
                    {
                        SetTableOfContentsSyncLocation();
                    }
                }
            }
        }

        /// <summary>
        /// Selection made by the code; setting IsSelected makes the tree show the item. When the
        /// item is already current but is no longer selected in the tree, fIgnoreNextSelection is
        /// set. That way a resulting write to CurrentItem is consumed by the setter rather than
        /// treated as a user move.
        /// </summary>
        protected void SetCurrentItem(TreeItemViewModel value)
        {
            if (value != fCurrentItem)
            {
                fCurrentItem = value;
                if (fCurrentItem != null)
                {
                    fCurrentItem.IsSelected = true;
                }
                NotifyOfPropertyChange(() => CurrentItem);
            }
            else if (fCurrentItem != null && !fCurrentItem.IsSelected)
            {
                fIgnoreNextSelection = true;
                fCurrentItem.IsSelected = true;
            }
        }

        // Show Outline
        private bool fShowOutline;

        public bool ShowOutline
        {
            get
            {
                return fShowOutline;
            }
            set
            {
                if (value != fShowOutline)
                {
                    // Applies the new setting to the loaded root items right away.
                    fShowOutline = value;
                    NotifyOfPropertyChange(() => ShowOutline);
                    SetOutline();
                }
            }
        }

        // Show Page Numbers
        private bool fShowPageNumbers;

        public bool ShowPageNumbers
        {
            get
            {
                return fShowPageNumbers;
            }
            set
            {
                if (value != fShowPageNumbers)
                {
                    fShowPageNumbers = value;
                    NotifyOfPropertyChange(() => ShowPageNumbers);
                    SetPageVisibility();
                }
            }
        }

        // Search Data
        public virtual bool HasSearchResults
        {
            // Search hooks for subclasses to override. The defaults mean there are no search
            // results, so Reset takes the normal load path and BookHitCount is 0.
            get { return false; }
        }
        public virtual WSearchResults VitalBookSearchResults
        {
            get { return null; }
        }
        public virtual WPictureBookSearchResults PictureBookSearchResults
        {
            get { return null; }
        }
        public virtual WEPUBSearchResults EPUBBookSearchResults
        {
            get { return null; }
        }
        public virtual int BookHitCount
        {
            get { return 0; }
        }

        // Section List
        private ReadOnlyCollection<OptionViewModel<BookLocation>> fSectionList;

        public ReadOnlyCollection<OptionViewModel<BookLocation>> SectionList
        {
            get
            {
                return fSectionList;
            }
            protected set
            {
                if (fSectionList != value)
                {
                    fSectionList = value;
                    NotifyOfPropertyChange(() => SectionList);
                }
            }
        }

        // Current Section
        private OptionViewModel<BookLocation> fCurrentSection;

        public OptionViewModel<BookLocation> CurrentSection
        {
            get
            {
                return fCurrentSection;
            }
            set
            {
                // The first assignment, made while no section is current, only stores the value
                // and refreshes the Prev/Next flags. It does not notify CurrentSection, move the
                // tree or raise SectionLocationChanged. Later changes select the section and move
                // the tree only if its current item lies outside the new section; in that case
                // they also report the section's location.
                if (fCurrentSection == null)
                {
                    fCurrentSection = value;
                    NotifyOfPropertyChange(() => CanPrevSection);
                    NotifyOfPropertyChange(() => CanNextSection);
                }
                else if (fCurrentSection != value)
                {
                    SetCurrentSection(value);

                    if (SyncToCurrentSection(fCurrentSection))
                    {
                        SetSectionSyncLocation();
                    }
                }
            }
        }

        /// <summary>
        /// Selection path used by sync code: it updates the field and the bindings but does not
        /// move the tree or raise location events.
        /// </summary>
        protected void SetCurrentSection(OptionViewModel<BookLocation> value)
        {
            if (fCurrentSection != value)
            {
                fCurrentSection = value;
                NotifyOfPropertyChange(() => CurrentSection);
                NotifyOfPropertyChange(() => CanPrevSection);
                NotifyOfPropertyChange(() => CanNextSection);
            }
        }

        public string AutomationCurrentSectionNavLabel
        {
            get
            {
                return Resources.CurrentChapterNavLabel;
            }
        }

        // Refresh
        public virtual void Reset()
        {
            // Marks the whole reload as a sync, so selections made while rebuilding raise no
            // location events. fCurrentItem is cleared directly, without notification.
            fSyncAction = true;

            fCurrentItem = null;
            fSearchRoot = null;

            try
            {
                // In search mode the subclass builds the result tree, then the stored location, if
                // any, reselects a matching hit. Normal mode also rebuilds the section list before
                // syncing.
                if (HasSearchResults)
                {
                    LoadSearch();
                    if (fSyncLocation != BookLocation.NoLocation)
                    {
                        SyncLocation();
                    }
                }
                else
                {
                    LoadNormal();
                    LoadSectionList();
                    if (fSyncLocation != BookLocation.NoLocation)
                    {
                        fIgnoreNextSelection = true; // so the selected TOC item does not become null
                        SyncLocation();
                    }
                }

                // The section list may have been replaced, so the Prev/Next flags are refreshed.
                NotifyOfPropertyChange(() => CanPrevSection);
                NotifyOfPropertyChange(() => CanNextSection);

            }
            catch (Exception ex)
            {
                // A load failure is logged. Because the exception is not rethrown, fSyncAction is
                // still reset below.
                fLog.Error(ex);
            }

            fSyncAction = false;
        }

        // Location Syncing Commands
        public void SyncSection()
        {
            // Reselects the chapter for the stored location without touching the tree.
            fSyncAction = true;

            if (fSyncLocation != BookLocation.NoLocation)
            {
                SyncCurrentSectionToLocation(fSyncLocation);
            }

            fSyncAction = false;
        }

        public void SyncTableOfContents()
        {
            fSyncAction = true;

            // Syncs the tree only. The NoLocation check happens inside the tree walks, which
            // return early on it.
            SyncCurrentItemToLocation(fSyncLocation);

            fSyncAction = false;
        }

        /// <summary>
        /// Moves both the tree and the chapter list to fSyncLocation. Reset uses it, and so does
        /// the CurrentItem setter to undo an ignored UI selection.
        /// </summary>
        public void SyncLocation()
        {
            fSyncAction = true;

            if (fSyncLocation != null)
            {
                SyncCurrentItemToLocation(fSyncLocation);
                SyncCurrentSectionToLocation(fSyncLocation);
            }

            fSyncAction = false;
        }

        // Set Sync Location?
        public void SetLocation(BookLocation inLocation)
        {
            // Invalid locations are dropped, and the previous fSyncLocation is kept.
            if (!inLocation.IsValid())
            {
                return;
            }

            if (fSyncBlocked)
            {
                return; // see the fSyncBlock comments above.
            }

            fSyncAction = true;

            // The location is stored first because both sync calls, and later user-selection
            // comparisons, read fSyncLocation. The chapter list is updated before the tree.
            fSyncLocation = inLocation;
            SyncCurrentSectionToLocation(fSyncLocation);
            SyncCurrentItemToLocation(fSyncLocation);

            fSyncAction = false;
        }

        public void SetLocation(String cfi)
        {
            // Converts the CFI string with an empty second argument; the main overload then checks
            // whether the result is valid.
            SetLocation(BookLocation.FromCFI(cfi, String.Empty));
        }

        public void SetLocation(WPDFLocation loc)
        {
            // A null PDF location is ignored.
            if (loc != null)
            {
                SetLocation(BookLocation.FromPDFLocation(loc));
            }
        }

        // Set SyncLocation
        private void SetTableOfContentsSyncLocation()
        {
            // Only user selections report a location. If the item's location differs from the
            // stored one, fSyncBlocked is set and the timer is restarted; Stop then Start resets
            // the 500 ms wait. A location coming back through SetLocation during that wait is then
            // ignored instead of moving the tree again.
            if (!fSyncAction)
            {
                BookLocation loc = GetTableOfContentsLocation(CurrentItem);
                if (loc != fSyncLocation)
                {
                    fSyncBlocked = true; // see the fSyncBlock comments above.
                    fSyncBlockResetTimer.Stop();
                    fSyncBlockResetTimer.Start();

                    fSyncLocation = loc;

                    if (TableOfContentsLocationChanged != null)
                    {
                        TableOfContentsLocationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        private void SetSectionSyncLocation()
        {
            // Unlike the tree path, this sets no sync block. It stores the section's start and
            // raises SectionLocationChanged when that differs from the stored location.
            if (!fSyncAction && CurrentSection != null)
            {
                BookLocation loc = CurrentSection.GetValue();
                if (loc != fSyncLocation)
                {
                    fSyncLocation = loc;

                    // raise event
                    if (SectionLocationChanged != null)
                    {
                        SectionLocationChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        // Refresh Context Items
        private void RefreshContextItems()
        {
            var items = new List<MenuItemViewModel>
            {
                new MenuItemViewModel(Resources.CopyOutlineTitle, param => CopyOutlineTitle()),
                new MenuItemViewModel(Resources.CopyOutlineLink, param => CopyOutlineLink())
            };

            this.ContextItems = new ReadOnlyCollection<MenuItemViewModel>(items);
        }

        // Set Hide/Show OutLine
        private void SetOutline()
        {
            // In normal mode each root item applies the outline setting itself. In search mode the
            // search root and each root item receive the ShowOutline value.
            if (!HasSearchResults)
            {
                foreach (TableOfContentsItemViewModel vm in RootItems)
                {
                    vm.SetOutline();
                }
            }
            else
            {
                foreach (TableOfContentsSearchItemViewModel vm in RootItems)
                {
                    fSearchRoot.ShowOutline(ShowOutline);
                    vm.ShowOutline = ShowOutline;
                }
            }
        }

        // Set Hide/Show Page Numbers
        private void SetPageVisibility()
        {
            // Both modes set ShowPage only on root items. Normal-mode items are cast to
            // TableOfContentsItemViewModel.
            if (!HasSearchResults)
            {
                foreach (TreeItemViewModel vm in RootItems)
                {
                    ((TableOfContentsItemViewModel)vm).ShowPage = ShowPageNumbers;
                }
            }
            else
            {
                foreach (TableOfContentsSearchItemViewModel vm in RootItems)
                {
                    vm.ShowPage = ShowPageNumbers;
                }
            }
        }

        // Load Normal
        protected virtual void LoadNormal()
        {
        }

        // Load Search Result
        protected virtual void LoadSearch()
        {
        }

        // Load Table of Contents Sections
        protected virtual void LoadSectionList()
        {
        }

        // Event Handling
        protected void OnTableOfContentsIsExpandedChanged(Object sender, EventArgs e)
        {
            // When the selected item is expanded, its children become visible, so the walk
            // continues inside it to pick the child nearest fSyncLocation. In search mode the item
            // is ignored and search matching runs instead.
            TableOfContentsItemViewModel toc = sender as TableOfContentsItemViewModel;
            if (toc != null && toc.IsExpanded && toc.IsSelected)
            {
                SyncCurrentItemToLocation(toc, fSyncLocation);
            }
        }

        // Location Synchronization
        private BookLocation GetTableOfContentsLocation(TreeItemViewModel tocViewModel)
        {
            // Tree and search items both carry a Location. Anything else, including null, maps to
            // NoLocation.
            TableOfContentsItemViewModel tocItem = tocViewModel as TableOfContentsItemViewModel;
            if (tocItem != null)
            {
                return tocItem.Location;
            }

            TableOfContentsSearchItemViewModel tocSearchItem = tocViewModel as TableOfContentsSearchItemViewModel;
            if (tocSearchItem != null)
            {
                return tocSearchItem.Location;
            }

            return BookLocation.NoLocation;
        }

        /// <summary>
        /// The parent is only used for the normal tree. In search mode the whole result tree is
        /// searched.
        /// </summary>
        protected void SyncCurrentItemToLocation(TableOfContentsItemViewModel parent, BookLocation loc)
        {
            if (fSearchRoot == null)
            {
                SyncLocationNormal(parent, loc);
            }
            else
            {
                SyncLocationSearch(loc);
            }
        }

        protected void SyncCurrentItemToLocation(BookLocation loc)
        {
            if (fSearchRoot == null)
            {
                SyncLocationNormal(loc);
            }
            else
            {
                SyncLocationSearch(loc);
            }
        }

        /// <summary>
        /// Returns true when the tree had to move to the section start. Example with sections
        /// starting at 10, 20 and 30: choosing 20 while the tree item sits at 25 keeps the tree and
        /// returns false; with the item at 35 the tree moves to 20 and true is returned. For the
        /// last section, any item at or after its start counts as inside. CanNextSection reads
        /// fCurrentSection, which the setter has already made equal to section, so index + 1 is in
        /// range.
        /// </summary>
        protected Boolean SyncToCurrentSection(OptionViewModel<BookLocation> section)
        {
            if (section == null)
            {
                return false;
            }

            BookLocation currentItemLocation = GetTableOfContentsLocation(CurrentItem);

            BookLocation loc = section.GetValue();

            if (CanNextSection)
            {
                int index = fSectionList.IndexOf(section);
                BookLocation nextLoc = fSectionList[index + 1].GetValue();
                if (currentItemLocation >= loc && currentItemLocation < nextLoc)
                {
                    // The current cfi is inside a chapter and will not change the selected chapter
                    return false;
                }
            }
            else if (currentItemLocation >= loc)
            {
                return false; // already in last chapter
            }

            SyncCurrentItemToLocation(loc);

            return true;
        }

        protected void SyncCurrentSectionToLocation(BookLocation loc)
        {
            // Nothing to do when the current section already starts at loc.
            if (fCurrentSection != null && fCurrentSection.GetValue() == loc)
            {
                return;
            }

            // Selects the last section starting at or before loc, reading the list as ascending.
            // With sections at 10, 20 and 30: loc 20 matches exactly. Loc 25 passes 10 and 20,
            // stops at 30 and picks 20. Loc 5 stops at once and keeps fSectionList[0]. An empty
            // list selects nothing.
            OptionViewModel<BookLocation> currentSection = fSectionList.Count > 0 ? fSectionList[0] : null;
            foreach (OptionViewModel<BookLocation> section in fSectionList)
            {
                if (section.GetValue() == loc)
                {
                    SetCurrentSection(section);
                    return;
                }

                if (!(section.GetValue() < loc))
                {
                    break;
                }

                currentSection = section;
            }

            if (currentSection != null)
            {
                SetCurrentSection(currentSection);
            }
        }

        /// <summary>
        /// Returns at once for NoLocation. Otherwise the search starts at the top level of the
        /// tree.
        /// </summary>
        private void SyncLocationNormal(BookLocation loc)
        {
            if (loc == BookLocation.NoLocation)
            {
                return;
            }

            if (fRootItems != null)
            {
                int elementID = -1;
                fLog.Verbose("SyncLocationNormal - ID = {0},{1}", elementID, loc.CFI);

                try
                {
                    TableOfContentsItemViewModel toc = CurrentItem as TableOfContentsItemViewModel;
                    if (toc != null && toc.Location == loc)
                    {
                        return; // dont evaluate if the item is already selected -- better sync
                    }

                    // Same walk as for sections: an exact match is selected, otherwise the last
                    // item before loc. That item is selected as is when it is a leaf or collapsed,
                    // so syncing does not open collapsed branches; an expanded one is searched
                    // further by the overload below. Nothing is selected when loc comes before
                    // every top item.
                    TableOfContentsItemViewModel best = null;
                    foreach (TableOfContentsItemViewModel top in fRootItems)
                    {
                        fLog.Verbose("SyncLocationNormal - {0} - {1}", top.Location, top.Title);
                        if (top.Location == loc)
                        {
                            SetCurrentItem(top);
                            fLog.Verbose("SyncLocationNormal - Section Match -- {0} - {1}", loc, top.Title);
                            return;
                        }
                        if (!(top.Location < loc))
                        {
                            break;
                        }
                        best = top;
                    }

                    if (best == null)
                    {
                        fLog.Verbose("SyncLocationNormal - No match -- do nothing");
                    }
                    else if (!best.HasChildren || !best.IsExpanded)
                    {
                        fLog.Verbose("SyncLocationNormal - Best section match -- no child");
                        SetCurrentItem(best);
                    }
                    else
                    {
                        SyncLocationNormal(best, loc);
                    }
                }
                catch (Exception ex)
                {
                    // Errors during the walk, including a root item that is not a
                    // TableOfContentsItemViewModel, are logged rather than thrown.
                    fLog.Error(ex);
                }
            }
        }

        /// <summary>
        /// Descends into an expanded item, loading placeholder children first so the walk sees real
        /// items. When no child starts at or before loc, the parent itself is selected. Otherwise
        /// the same leaf-or-collapsed rule decides whether to select the child or go one level
        /// deeper.
        /// </summary>
        private void SyncLocationNormal(TableOfContentsItemViewModel parent, BookLocation loc)
        {
            fLog.Verbose("SyncLocationNormal - Going deeper - {0}", parent.Title);
            if (parent.HasPlaceholder)
            {
                parent.LoadChildren();
            }

            TableOfContentsItemViewModel best = null;
            foreach (TableOfContentsItemViewModel top in parent.Children)
            {
                if (top.Location == loc)
                {
                    SetCurrentItem(top);
                    fLog.Verbose("SyncLocationNormal - Perfect Match -- {0} - {1}", loc, top.Title);
                    return;
                }
                if (!(top.Location < loc))
                {
                    break;
                }

                best = top;
            }

            if (best == null)
            {
                fLog.Verbose("SyncLocationNormal - No child match -- selecting parent");
                SetCurrentItem(parent);
            }
            else if (!best.HasChildren || !best.IsExpanded)
            {
                fLog.Verbose("SyncLocationNormal - Best child match - {0}", best.Title);
                SetCurrentItem(best);
            }
            else
            {
                SyncLocationNormal(best, loc);
            }
        }

        /// <summary>
        /// Search results are selected only on an exact match. A location that falls between hits
        /// leaves the selection alone.
        /// </summary>
        private void SyncLocationSearch(BookLocation loc)
        {
            if (fRootItems != null && loc != BookLocation.NoLocation)
            {
                TableOfContentsSearchItemViewModel toc = CurrentItem as TableOfContentsSearchItemViewModel;
                if (toc != null && toc.Location == loc)
                {
                    return; // dont evaluate if the item is already selected -- better sync
                }

                TableOfContentsSearchItemViewModel vm = FindLocation(fRootItems, loc);
                if (vm != null && vm.Location == loc)
                {
                    SetCurrentItem(vm);
                }
            }
        }

        /// <summary>
        /// Finds the deepest item at or before loc, entering the children of expanded items only.
        /// With top items at 10, 20 and 30 and loc 25, it stops at 20; if 20 is expanded and has a
        /// child at 22, that child is returned. Null is returned when loc comes before the first
        /// item. Items are read as ascending.
        /// </summary>
        private static TableOfContentsSearchItemViewModel FindLocation(IEnumerable<TreeItemViewModel> inNodes, BookLocation loc)
        {
            // find the handle section
            TableOfContentsSearchItemViewModel vm = null;
            foreach (TableOfContentsSearchItemViewModel vmTreeNode in inNodes)
            {
                if (!(vmTreeNode.Location <= loc))
                {
                    break;
                }

                vm = vmTreeNode;
            }

            if (vm != null && vm.IsExpanded && vm.HasChildren)
            {
                if (vm.HasPlaceholder)
                {
                    vm.LoadChildren();
                }

                TableOfContentsSearchItemViewModel child = FindLocation(vm.Children, loc);
                if (child != null)
                {
                    vm = child;
                }
            }

            return vm;
        }
    }
}
