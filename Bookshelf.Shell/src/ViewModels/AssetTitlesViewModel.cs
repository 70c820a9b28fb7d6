/*
 * Drives the bookshelf titles pane: it turns the chosen categories and any active search into a
 * sorted list of AssetItemViewModel rows, tracks the current item, and exposes summary, progress,
 * header, footer and context-menu state for binding. SetCategories and several aggregator events
 * rebuild the list through LoadAssetList, while a lazily created BookshelfSearch streams results
 * in through OnBeforeSearch, OnSearchProgress and OnAfterSearch. Download and copy events are
 * routed to the matching row through a URL cache and folded into one shared progress bar and
 * summary line. The selection is remembered by BaseURL so it can be picked again after each
 * rebuild and across a PersistState save and load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.ClassExtensions;
using Bookshelf.Shell.Commands;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Tasks;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using JalreRio.Controls;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
    public class AssetTitlesViewModel : PropertyChangedBase,
        IHandle<CollectionChangedEvent>,
        IHandle<UpdateLicenseStatusEvent>,
        IHandle<CopyFileEvent>,
        IHandle<CopyFileProgressEvent>,
        IHandle<CopyFileBusyChangedEvent>,
        IHandle<DownloadFileEvent>,
        IHandle<DownloadFileProgressEvent>,
        IHandle<DownloadFileBusyChangedEvent>,
        IHandle<DownloadFileHistoryChangedEvent>,
        IHandle<ShutdownEvent>,
        IHandle<CoverViewEnabledChangedEvent>
    {
        /// <summary>
        /// Sort keys offered by SortOptions in this order. SortAssets maps Title and Author to
        /// ascending sorts and RecentlyViewed to a descending sort on last access time.
        /// </summary>
        public enum SortOption
        {
            Title, Author, RecentlyViewed
        }

        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly CopyFileController fCopyFile;
        private readonly NetworkMonitor fNetMon;
        private readonly WAssetDownload fAssetDownload;
        private readonly WAssetManager fAssetManager;
        private readonly WRecentSearches fRecentSearches;
        private readonly WViewerPrefs fPrefs;
        private readonly TitleMessageViewModel fMessageViewModel;
        private readonly MyHighlighterViewModel fMyHighlighterViewModel;
        private readonly GuestHighlighterViewModel fGuestHighlighterViewModel;
        private readonly CopyInfoViewModel fCopyInfoViewModel;
        /// <summary>
        /// Rows bound to the view. They are rebuilt by LoadAssetList, cleared by OnBeforeSearch and
        /// appended to during a search.
        /// </summary>
        private readonly ObservableCollection<AssetItemViewModel> fAssets;
        /// <summary>
        /// URL to row cache used by GetItem. It is cleared every time fAssets is cleared, so it
        /// never points at rows from an earlier list.
        /// </summary>
        private readonly Dictionary<string, AssetItemViewModel> fAssetDict;
        private readonly ObservableCollection<string> fSearchSuggestions;
        /// <summary>
        /// One cover download manager shared by every row created here. ShutdownEvent cancels all
        /// of its requests at once.
        /// </summary>
        private readonly WHttpRequestManager fCoverDownloadMgr;

        /// <summary>
        /// Kept only after a successful license update event. SetHeaderViewModel shows it only
        /// while it reports IsBusy.
        /// </summary>
        private UpdateLicenseViewModel fUpdateLicenseViewModel = null;
        /// <summary>
        /// Selected categories as WNavTreeItem objects. SetCategories replaces a null argument with
        /// an empty list, so later loops over it do not see null from that path.
        /// </summary>
        private ArrayList fCategories = new ArrayList();
        private bool fAdvancedSearchIsSet = false;
        /// <summary>
        /// Set by SetCategories when any selected category is the downloads category. It makes
        /// download history changes reload the list.
        /// </summary>
        private bool fIncludesDownloadCategory;
        /// <summary>
        /// True when every selected category is a marker item or marker group. An empty selection
        /// leaves it true, because the loop in SetCategories never clears it.
        /// </summary>
        private bool fOnlyHighlighterCategories;
        /// <summary>
        /// BaseURL of the selected row, saved before each rebuild and persisted under
        /// "SelectedBook". Empty means there is nothing to reselect.
        /// </summary>
        private string fCurrentBook = string.Empty;

        private WBookListManager fBookListManager;
        private BookshelfSearch fSearch;
        private PersistState fPersistState;

        private ICommand fClearSearchHistoryCommand;
        private ReadOnlyCollection<MenuItemViewModel> fContextItems;
        private AssetItemViewModel fCurrentItem;
        private string fSummary;
        private double fProgress = 0;
        private bool fHasProgress = false;
        private PropertyChangedBase fHeaderViewModel = null;
        private PropertyChangedBase fFooterViewModel = null;
        /// <summary>
        /// The user's own list or cover choice. IsListView can still report true while this is
        /// false, because of searches and preferences.
        /// </summary>
        private bool fIsListView = false;
        private OptionViewModel<SortOption> fSortSelection;
        private ReadOnlyCollection<OptionViewModel<SortOption>> fSortOptions;

        /// <summary>
        /// Child view models come from IoC, and Subscribe registers this instance for every IHandle
        /// interface it implements. The default sort goes to the field, not the SortSelection
        /// property, so no sort or change notification runs against the empty list.
        /// </summary>
        public AssetTitlesViewModel(ILogEx log, IEventAggregator eventAggregator, CopyFileController copyFile,
            NetworkMonitor netMon, WAssetDownload assetDownload, WAssetManager assetManager,
            WRecentSearches recentSearches, WViewerPrefs prefs)
        {
            fLog = log;
            fEventAggregator = eventAggregator;
            fCopyFile = copyFile;
            fNetMon = netMon;
            fAssetDownload = assetDownload;
            fAssetManager = assetManager;
            fRecentSearches = recentSearches;
            fPrefs = prefs;
            fAssets = new ObservableCollection<AssetItemViewModel>();
            fAssetDict = new Dictionary<string, AssetItemViewModel>();
            fCoverDownloadMgr = new WHttpRequestManager();
            fSearchSuggestions = new ObservableCollection<string>();
            Summary = Properties.Resources.NoCategorySelected;

            fMessageViewModel = IoC.Get<TitleMessageViewModel>();
            fMyHighlighterViewModel = IoC.Get<MyHighlighterViewModel>();
            fGuestHighlighterViewModel = IoC.Get<GuestHighlighterViewModel>();
            fCopyInfoViewModel = IoC.Get<CopyInfoViewModel>();

            fEventAggregator.Subscribe(this);

            fSortSelection = SortOptions[0];
        }

        /// <summary>
        /// Created on first use and reused until ClearAssetListManager disposes it. The
        /// autocomplete handlers are attached only here, so every instance in use feeds
        /// SearchSuggestions.
        /// </summary>
        private WBookListManager BookListManager
        {
            get
            {
                if (fBookListManager != null) return fBookListManager;

                fBookListManager = new WBookListManager();
                fBookListManager.AddAutocompleteResult += OnAddAutocompleteResult;
                fBookListManager.ClearAutocompleteResults += OnClearAutocompleteResult;
                return fBookListManager;
            }
        }

        /// <summary>
        /// Created on first use on top of BookListManager, so touching Search also creates the list
        /// manager. The handlers attached here are the only path by which search start, progress,
        /// end, clear and cancel reach this class.
        /// </summary>
        private BookshelfSearch Search
        {
            get
            {
                if (fSearch != null) return fSearch;

                fSearch = new BookshelfSearch(fLog, BookListManager, fAssetManager);
                fSearch.SearchCleared += OnSearchCleared;
                fSearch.SearchCanceled += OnSearchCanceled;
                fSearch.AsyncTaskStart += OnBeforeSearch;
                fSearch.AsyncTaskEnd += OnAfterSearch;
                fSearch.AsyncTaskProgress += OnSearchProgress;
                return fSearch;
            }
        }

        /// <summary>
        /// Accepts a value only while no state object is attached, so a second assignment is
        /// ignored. OnSaveState detaches and nulls it, and a new one can then be set.
        /// </summary>
        public PersistState PersistState
        {
            get { return fPersistState; }
            set
            {
                if (fPersistState == null)
                {
                    fPersistState = value;
                    fPersistState.LoadStateEvent += OnLoadState;
                    fPersistState.SaveStateEvent += OnSaveState;
                }
            }
        }

        /// <summary>
        /// Reads the persisted BaseURL and reselects that row if it is present in the current list.
        /// An empty value selects nothing.
        /// </summary>
        private void OnLoadState(object sender, EventArgs e)
        {
            fCurrentBook = fPersistState.GetStringValue("SelectedBook", string.Empty);
            RestoreSelection();
        }

        /// <summary>
        /// Captures the current selection before writing it, then unhooks both handlers and drops
        /// the reference, so each attached state object is saved at most once.
        /// </summary>
        private void OnSaveState(object sender, EventArgs e)
        {
            SaveSelection();
            fPersistState.SetValue("SelectedBook", fCurrentBook);

            fPersistState.LoadStateEvent -= OnLoadState;
            fPersistState.SaveStateEvent -= OnSaveState;
            fPersistState = null;
        }

        /// <summary>
        /// Cover view treats activation as a status action. An active row is cancelled and a row
        /// that still needs its file is downloaded. Every other case, and every case in list view,
        /// publishes ActivateLinkEvent with the row's URL and search terms.
        /// </summary>
        public void Activate()
        {
            if (CurrentItem == null) return;

            WNavTreeItem data = CurrentItem.Data;
            if (data == null) return;

            if (!IsListView)
            {
                if (CurrentItem.IsActive)
                {
                    CurrentItem.Cancel();
                    return;
                }

                if (CurrentItem.NeedsDownload)
                {
                    DownloadAsset();
                    return;
                }
            }

            fLog.Verbose("AssetTitlesViewModel - Activate: {0}", data.URL);
            fEventAggregator.Publish(new ActivateLinkEvent(data.URL, data.SearchTerms));
        }


        /// <summary>
        /// A plain or advanced search being set enables Clear. The same value forces IsListView to
        /// true, so search results always show as a list.
        /// </summary>
        public bool CanClearSearch
        {
            get { return SearchIsSet || AdvancedSearchIsSet; }
        }

        /// <summary>
        /// Assigns empty terms through the SearchTerms setter, which also recomputes
        /// AdvancedSearchIsSet. That creates the search object if none exists yet.
        /// </summary>
        public void ClearSearch()
        {
            SearchTerms = new WSearchTerms();
        }

        /// <summary>
        /// Set true in OnBeforeSearch and false in OnAfterSearch, with manual notifications because
        /// the auto-property does not raise them.
        /// </summary>
        public bool CanCancelSearch { get; private set; }

        /// <summary>
        /// Does nothing if no search was ever created. It does not force one into existence.
        /// </summary>
        public void CancelSearch()
        {
            if (fSearch != null) fSearch.Cancel();
        }

        /// <summary>
        /// Created once and cached. The command ignores its parameter.
        /// </summary>
        public ICommand ClearSearchHistoryCommand
        {
            get
            {
                return fClearSearchHistoryCommand ?? (fClearSearchHistoryCommand = new RelayCommand(param => ClearSearchHistory()));
            }
        }

        /// <summary>
        /// Removes the "bookshelf" recent searches from storage, then raises a SearchHistory
        /// notification so bindings re-read the list from fRecentSearches.
        /// </summary>
        public void ClearSearchHistory()
        {
            SearchHistory.Clear();
            fRecentSearches.ClearRecentlySearched("bookshelf");
            NotifyOfPropertyChange(() => SearchHistory);
        }

        /// <summary>
        /// Info is offered only for rows whose URL the asset manager reports as a vital book.
        /// </summary>
        public bool CanShowAssetInfo
        {
            get { return CurrentItem != null && fAssetManager.IsVitalBook(CurrentItem.Data.URL); }
        }

        /// <summary>
        /// The dialog opens later on the UI dispatcher. CurrentItem is passed as the argument when
        /// this method is called, so the dialog shows that row even if the selection changes before
        /// the dispatch runs.
        /// </summary>
        public void ShowAssetInfo()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<AssetItemViewModel>(delegate(AssetItemViewModel param)
            {
                IWindowManager windowManager = IoC.Get<IWindowManager>();
                AssetItemInfoViewModel model = IoC.Get<AssetItemInfoViewModel>();
                model.Init(param);

                if (windowManager != null) windowManager.ShowDialog(model);
            }), CurrentItem);
        }

        /// <summary>
        /// True only for a vital book whose VBK path is non-empty and names an existing file.
        /// RefreshContextItems uses this to decide whether to add the Explorer entry.
        /// </summary>
        public bool CanShowInExplorer
        {
            get
            {
                if (CurrentItem == null) return false;

                string url = CurrentItem.Data.URL;

                string vbkUrl = string.Empty;

                if (fAssetManager.IsVitalBook(url))
                {
                    vbkUrl = fAssetManager.GetVBKPath(url);
                }

                return !string.IsNullOrEmpty(vbkUrl) && File.Exists(vbkUrl);
            }
        }

        /// <summary>
        /// Resolves the same VBK path as CanShowInExplorer and quietly returns when there is no
        /// path or no file.
        /// </summary>
        public void ShowInExplorer()
        {
            string url = CurrentItem.Data.URL;

            string vbkUrl = string.Empty;
            if (fAssetManager.IsVitalBook(url))
            {
                vbkUrl = fAssetManager.GetVBKPath(url);
            }

            if (string.IsNullOrEmpty(vbkUrl))
            {
                return;
            }

            // Collapses doubled backslashes, so a path such as C:\\Books\\a.vbk becomes
            // C:\Books\a.vbk before the existence check and the Explorer arguments.
            string fileName = vbkUrl.Replace(@"\\", @"\");

            if (!File.Exists(fileName))
            {
                return;
            }

            try
            {
                // Explorer's /e switch opens a folder tree, and /select highlights the quoted file
                // inside its folder.
                ProcessStartInfo info = new ProcessStartInfo
                {
                    FileName = "explorer",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Normal,
                    Arguments = string.Format("/e,\"{0}\",/select", fileName)
                };
                Process.Start(info);
            }
            catch (Exception e)
            {
                // A failure to start Explorer is logged and otherwise ignored.
                fLog.Error("Unable to show file in explorer.");
                fLog.Error(e);
            }
        }

        /// <summary>
        /// Runs when a search starts. It enables Cancel, refreshes the flags that depend on search
        /// state, and empties the list and URL cache so results stream into a clean list.
        /// </summary>
        private void OnBeforeSearch(object sender, EventArgs e)
        {
            CanCancelSearch = true;
            NotifyOfPropertyChange(() => CanClearSearch);
            NotifyOfPropertyChange(() => CanCancelSearch);
            NotifyOfPropertyChange(() => IsListView);

            fAssets.Clear();
            fAssetDict.Clear();
            // Resets the bar to zero and shows it. Progress only notifies on changes of at least
            // 0.01, so 0 after 0 raises nothing.
            Progress = 0;
            HasProgress = true;
        }

        /// <summary>
        /// Reports of zero or less are ignored. Any positive report updates the bar and appends
        /// whatever BookListManager.BookList returns at that moment.
        /// </summary>
        private void OnSearchProgress(object sender, AsyncTaskProgressEventArgs e)
        {
            if (e.Progress <= 0) return;

            Progress = e.Progress;
            IncrementalLoadAssetList();
        }

        /// <summary>
        /// Cancel is turned off before the early returns, so it is disabled on cancellation and on
        /// error as well. Those early returns leave HasProgress as it was; OnSearchCanceled is the
        /// handler that hides the bar on cancel.
        /// </summary>
        private void OnAfterSearch(object sender, AsyncTaskEndEventArgs e)
        {
            CanCancelSearch = false;
            NotifyOfPropertyChange(() => CanCancelSearch);

            if (e.Cancelled) return;

            if (e.Error != null)
            {
                fLog.Error(e.Error);
                return;
            }

            // Only a completed, error-free search appends the final results, hides the bar and
            // records history.
            IncrementalLoadAssetList();
            HasProgress = false;

            // Only smart terms with text go into recent searches. An advanced search with an empty
            // smart string is not recorded.
            if (SearchTerms != null && SearchTerms.Smart.Length > 0)
            {
                fRecentSearches.AddRecentlySearched(SearchTerms.Smart, "bookshelf");
                NotifyOfPropertyChange(() => SearchHistory);
            }

            // Rebuilt last, so the footer can reflect the finished search through
            // fMessageViewModel.SetSearch.
            SetFooterViewModel();
        }

        /// <summary>
        /// A cleared search rebuilds the full category list and drops the forced list view that a
        /// set search imposes.
        /// </summary>
        private void OnSearchCleared(object sender, EventArgs e)
        {
            LoadAssetList();
            HasProgress = false;
            NotifyOfPropertyChange(() => IsListView);
            NotifyOfPropertyChange(() => CanClearSearch);
        }

        private void OnSearchCanceled(object sender, EventArgs e)
        {
            HasProgress = false;
        }

        private void OnClearAutocompleteResult(object sender, EventArgs e)
        {
            fSearchSuggestions.Clear();
        }

        /// <summary>
        /// Called by the book list manager once per suggestion, after it raises
        /// ClearAutocompleteResults for a new batch.
        /// </summary>
        private void OnAddAutocompleteResult(string inResult)
        {
            fSearchSuggestions.Add(inResult);
        }

        /// <summary>
        /// A zero Max means the size is unknown, so the overall bar treats the file as just
        /// starting. The row still receives the raw position, maximum and progress.
        /// </summary>
        public void Handle(DownloadFileProgressEvent e)
        {
            UpdateDownloadStatus(e.Max > 0 ? e.Progress : 0);

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnDownloadProgress(e.Pos, e.Max, e.Progress);
        }

        /// <summary>
        /// Maps each download state to its handler. Any state not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Handle(DownloadFileEvent e)
        {
            switch (e.CopyState)
            {
                case DownloadFileState.Added:
                    OnDownloadAdded(e);
                    break;

                case DownloadFileState.Started:
                    OnDownloadStarted(e);
                    break;

                case DownloadFileState.Ended:
                    OnDownloadEnded(e);
                    break;

                case DownloadFileState.Success:
                    OnDownloadSuccess(e);
                    break;

                case DownloadFileState.Canceled:
                    OnDownloadCanceled(e);
                    break;

                case DownloadFileState.Failed:
                    OnDownloadFailed(e);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Marks the row as active and keeps the selection-dependent footer and context menu in
        /// step with the row's new status.
        /// </summary>
        private void OnDownloadAdded(DownloadFileEvent e)
        {
            // Show indeterminant progress for queued downloads
            UpdateDownloadStatus(0);

            // Application update has no associated asset
            if (string.IsNullOrEmpty(e.AssetUrl))
            {
                LoadAssetList();
                return;
            }

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null)
            {
                vm.OnDownloadActive();
                // rebuild footer view if selected item status changed
                if (vm.IsSelected) SetFooterViewModel();
                // update context menu if current item status changed
                if (vm == CurrentItem) RefreshContextItems();
            }
        }

        /// <summary>
        /// Events for URLs not in the current list are dropped, as in each per-row handler below.
        /// </summary>
        private void OnDownloadStarted(DownloadFileEvent e)
        {
            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnDownloadStarted();
        }

        private void OnDownloadCanceled(DownloadFileEvent e)
        {
            // Application update has no associated asset
            if (string.IsNullOrEmpty(e.AssetUrl))
            {
                LoadAssetList();
                return;
            }

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnDownloadCanceled();
        }

        private void OnDownloadFailed(DownloadFileEvent e)
        {
            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnDownloadError(e.Message);
        }

        private void OnDownloadSuccess(DownloadFileEvent e)
        {
            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnDownloadSuccess();
        }

        /// <summary>
        /// Recomputes the overall bar after a download leaves the queue. The context menu is
        /// rebuilt only when the row that finished is the current item, for example to swap Cancel
        /// for a version-check entry.
        /// </summary>
        private void OnDownloadEnded(DownloadFileEvent e)
        {
            UpdateDownloadStatus(0);

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            // update context menu if current item status changed
            if (vm != null && vm == CurrentItem) RefreshContextItems();
        }

        /// <summary>
        /// Recomputes the shared progress and summary from the download queue counters, with no
        /// fraction for an active file.
        /// </summary>
        public void Handle(DownloadFileBusyChangedEvent e)
        {
            UpdateDownloadStatus(0);
        }

        /// <summary>
        /// Download history only affects the list when the downloads category is among the selected
        /// categories.
        /// </summary>
        public void Handle(DownloadFileHistoryChangedEvent e)
        {
            if (fIncludesDownloadCategory) LoadAssetList();
        }

        /// <summary>
        /// Stops every pending cover request from the shared manager during application shutdown.
        /// </summary>
        public void Handle(ShutdownEvent e)
        {
            fCoverDownloadMgr.CancelAll();
        }

        /// <summary>
        /// Same dispatch as the download handler, for the copy queue. An unknown state throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Handle(CopyFileEvent e)
        {
            switch (e.CopyState)
            {
                case CopyFileState.Added:
                    OnCopyFileAdded(e);
                    break;

                case CopyFileState.Started:
                    OnCopyFileStarted(e);
                    break;

                case CopyFileState.Ended:
                    OnCopyFileEnded(e);
                    break;

                case CopyFileState.Success:
                    OnCopyFileSuccess(e);
                    break;

                case CopyFileState.Canceled:
                    OnCopyFileCanceled(e);
                    break;

                case CopyFileState.Failed:
                    OnCopyFileFailed(e);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A zero Max means the size is unknown, so the bar counts the file as not yet started. The
        /// row gets the raw values regardless.
        /// </summary>
        public void Handle(CopyFileProgressEvent e)
        {
            UpdateCopyStatus(e.Max > 0 ? e.Progress : 0);

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnCopyFileProgress(e.Pos, e.Max, e.Progress);
        }

        /// <summary>
        /// Unlike a queued download, a queued copy does not rebuild the footer. Only the context
        /// menu is refreshed, when the row is the current item.
        /// </summary>
        private void OnCopyFileAdded(CopyFileEvent e)
        {
            // Show indeterminant progress for queued copies
            UpdateCopyStatus(0);

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm == null) return;

            vm.OnCopyFileActive();

            // update context menu if current item status changed
            if (vm == CurrentItem) RefreshContextItems();
        }

        private void OnCopyFileStarted(CopyFileEvent e)
        {
            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnCopyFileStarted();
        }

        /// <summary>
        /// An empty URL cannot be matched to a row, so the list is rebuilt instead.
        /// </summary>
        private void OnCopyFileCanceled(CopyFileEvent e)
        {
            // Application copyFile has no associated asset
            if (string.IsNullOrEmpty(e.AssetUrl))
            {
                LoadAssetList();
                return;
            }

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnCopyFileCanceled();
        }

        private void OnCopyFileFailed(CopyFileEvent e)
        {
            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnCopyFileFailed(e.Message);
        }

        private void OnCopyFileSuccess(CopyFileEvent e)
        {
            AssetItemViewModel vm = GetItem(e.AssetUrl);
            if (vm != null) vm.OnCopyFileSuccess();
        }

        /// <summary>
        /// Recomputes the overall bar and refreshes the context menu if the finished copy belongs
        /// to the current item.
        /// </summary>
        private void OnCopyFileEnded(CopyFileEvent e)
        {
            UpdateCopyStatus(0);

            AssetItemViewModel vm = GetItem(e.AssetUrl);
            // update context menu if current item status changed
            if (vm != null && vm == CurrentItem) RefreshContextItems();
        }

        /// <summary>
        /// Recomputes the shared progress and summary from the copy queue counters.
        /// </summary>
        public void Handle(CopyFileBusyChangedEvent e)
        {
            UpdateCopyStatus(0);
        }

        /// <summary>
        /// Any state other than Success discards the stored view model, and the header is re-chosen
        /// right away.
        /// </summary>
        public void Handle(UpdateLicenseStatusEvent message)
        {
            fUpdateLicenseViewModel = message.State == UpdateLicenseState.Success ? message.ViewModel : null;
            SetHeaderViewModel();
        }

        /// <summary>
        /// IsListView depends on the cover-view preference, so it is re-raised along with
        /// CoverViewEnabled.
        /// </summary>
        public void Handle(CoverViewEnabledChangedEvent message)
        {
            NotifyOfPropertyChange(() => CoverViewEnabled);
            NotifyOfPropertyChange(() => IsListView);
        }

        public ObservableCollection<AssetItemViewModel> Items
        {
            get { return fAssets; }
        }

        /// <summary>
        /// Notifies only when a different collection instance is assigned. RefreshContextItems
        /// always builds a new one, so each refresh raises a notification.
        /// </summary>
        public ReadOnlyCollection<MenuItemViewModel> ContextItems
        {
            get { return fContextItems; }
            private set
            {
                if (ReferenceEquals(fContextItems, value)) return;
                fContextItems = value;
                NotifyOfPropertyChange(() => ContextItems);
            }
        }

        /// <summary>
        /// When no row is stored, the getter adopts the first row whose IsSelected flag is set. It
        /// returns null for an empty list or no selection.
        /// </summary>
        public AssetItemViewModel CurrentItem
        {
            get
            {
                if (fCurrentItem == null)
                {
                    foreach (AssetItemViewModel vm in Items)
                    {
                        if (vm.IsSelected)
                        {
                            fCurrentItem = vm;
                            break;
                        }
                    }
                }

                return fCurrentItem;
            }
            // Assigning the same instance does nothing. A change refreshes every command flag tied
            // to the row, rebuilds the menu, header and footer, and publishes
            // AssetItemChangedEvent with the current search flag and highlighter filter.
            set
            {
                if (ReferenceEquals(fCurrentItem, value)) return;

                fCurrentItem = value;
                NotifyOfPropertyChange(() => CurrentItem);
                NotifyOfPropertyChange(() => CanShowAssetInfo);
                NotifyOfPropertyChange(() => CanCancelCopyFile);
                NotifyOfPropertyChange(() => CanCancelDownload);
                RefreshContextItems();
                SetHeaderViewModel();
                SetFooterViewModel();
                fEventAggregator.Publish(new AssetItemChangedEvent(value, SearchIsSet, Filter));
            }
        }

        /// <summary>
        /// Null and unchanged values are ignored, so a summary can never be cleared to null through
        /// this setter.
        /// </summary>
        public string Summary
        {
            get { return fSummary; }
            set
            {
                if (value == null || value.Equals(fSummary)) return;
                fSummary = value;
                NotifyOfPropertyChange(() => Summary);
            }
        }

        /// <summary>
        /// Reading does not create the search object; with none, each read returns a new empty
        /// WSearchTerms. Writing goes through Search, so it creates one.
        /// </summary>
        public WSearchTerms SearchTerms
        {
            get { return fSearch != null ? fSearch.SearchTerms : new WSearchTerms(); }
            set
            {
                Search.SearchTerms = value;
                NotifyOfPropertyChange(() => SearchTerms);
                // An advanced search is a set search whose terms are neither smart nor empty. An
                // unset search always clears the flag.
                if (!SearchIsSet) AdvancedSearchIsSet = false;
                else AdvancedSearchIsSet = !value.IsSmart() && !value.IsEmpty();
            }
        }

        /// <summary>
        /// Builds a new list from the recent bookshelf searches on each read, so callers get a
        /// snapshot that does not track later changes.
        /// </summary>
        public List<string> SearchHistory
        {
            get { return fRecentSearches.BookshelfSearchList.Cast<WRecentSearch>().Select(rs => rs.fTerms).ToList(); }
        }

        public ObservableCollection<string> SearchSuggestions
        {
            get { return fSearchSuggestions; }
        }

        public bool IncludesDownloadCategory
        {
            get { return fIncludesDownloadCategory; }
        }

        /// <summary>
        /// False until a search object exists and reports that its terms are set.
        /// </summary>
        public bool SearchIsSet
        {
            get { return fSearch != null && fSearch.IsSet; }
        }

        public bool AdvancedSearchIsSet
        {
            get { return fAdvancedSearchIsSet; }
            private set
            {
                if (fAdvancedSearchIsSet == value) return;
                fAdvancedSearchIsSet = value;
                NotifyOfPropertyChange(() => AdvancedSearchIsSet);
                NotifyOfPropertyChange(() => CanClearSearch);
                NotifyOfPropertyChange(() => IsListView);
            }
        }

        public bool SearchIsBusy
        {
            get { return fSearch != null && fSearch.Busy; }
        }

        /// <summary>
        /// Exposes the categories only when every selected category is a highlighter one, and null
        /// otherwise. It is passed out with AssetItemChangedEvent.
        /// </summary>
        public ArrayList Filter
        {
            get { return fOnlyHighlighterCategories ? fCategories : null; }
        }

        /// <summary>
        /// Changes smaller than 0.01 are dropped to limit notifications. A value 0.005 above the
        /// current one does not update the bar.
        /// </summary>
        public double Progress
        {
            get { return fProgress; }
            set
            {
                if (Math.Abs(value - fProgress) < 0.01) return;

                fProgress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        /// <summary>
        /// Notifies on every assignment, even when the value does not change.
        /// </summary>
        public bool HasProgress
        {
            get { return fHasProgress; }
            set
            {
                fHasProgress = value;
                NotifyOfPropertyChange(() => HasProgress);
            }
        }

        /// <summary>
        /// Chosen only by SetHeaderViewModel. HasHeaderView is re-raised because it derives from
        /// this field.
        /// </summary>
        public PropertyChangedBase HeaderViewModel
        {
            get { return fHeaderViewModel; }
            private set
            {
                fHeaderViewModel = value;
                NotifyOfPropertyChange(() => HeaderViewModel);
                NotifyOfPropertyChange(() => HasHeaderView);
            }
        }

        public bool HasHeaderView
        {
            get { return fHeaderViewModel != null; }
        }

        /// <summary>
        /// Chosen only by SetFooterViewModel. HasFooterView is re-raised because it derives from
        /// this field.
        /// </summary>
        public PropertyChangedBase FooterViewModel
        {
            get { return fFooterViewModel; }
            private set
            {
                fFooterViewModel = value;
                NotifyOfPropertyChange(() => FooterViewModel);
                NotifyOfPropertyChange(() => HasFooterView);
            }
        }

        public bool HasFooterView
        {
            get { return fFooterViewModel != null; }
        }

        public bool CoverViewEnabled
        {
            get { return fPrefs.CoverViewEnabled; }
        }

        /// <summary>
        /// Reports list view when the user picked it, when any search is set, or when cover view is
        /// disabled in preferences. Setting false cannot show covers while either of the other two
        /// holds.
        /// </summary>
        public bool IsListView
        {
            get { return fIsListView || CanClearSearch || !fPrefs.CoverViewEnabled; }
            set
            {
                if (fIsListView == value) return;
                fIsListView = value;
                NotifyOfPropertyChange(() => IsListView);
                NotifyOfPropertyChange(() => TitlesViewLabel);
            }
        }

        /// <summary>
        /// The label names the view the user would switch to, so it shows the cover-view text while
        /// the list is visible.
        /// </summary>
        public string TitlesViewLabel
        {
            get { return IsListView ? Properties.Resources.ShowCoverView : Properties.Resources.ShowTitleListView; }
        }

        /// <summary>
        /// Null or the same instance is ignored. Any other option is stored, notified, and applied
        /// to the current rows at once.
        /// </summary>
        public OptionViewModel<SortOption> SortSelection
        {
            get { return fSortSelection; }
            set
            {
                if (value != null && !ReferenceEquals(value, fSortSelection))
                {
                    fSortSelection = value;
                    NotifyOfPropertyChange(() => SortSelection);
                    SortAssets();
                }
            }
        }

        /// <summary>
        /// Built once on first read. The constructor relies on index 0 being the title sort.
        /// </summary>
        public ReadOnlyCollection<OptionViewModel<SortOption>> SortOptions
        {
            get
            {
                if (fSortOptions == null)
                {
                    List<OptionViewModel<SortOption>> options = new List<OptionViewModel<SortOption>>
                    {
                        new OptionViewModel<SortOption>(Properties.Resources.SortByTitle, SortOption.Title),
                        new OptionViewModel<SortOption>(Properties.Resources.SortByAuthor, SortOption.Author),
                        new OptionViewModel<SortOption>(Properties.Resources.SortByRecentlyViewed, SortOption.RecentlyViewed),
                    };

                    fSortOptions = new ReadOnlyCollection<OptionViewModel<SortOption>>(options);
                }

                return fSortOptions;
            }
        }

        /// <summary>
        /// Cancels the current item's download and copy, and the running search, each only when its
        /// own flag allows it.
        /// </summary>
        public void Cancel()
        {
            if (CanCancelDownload) CancelDownload();
            if (CanCancelSearch) CancelSearch();
            if (CanCancelCopyFile) CancelCopyFile();
        }

        /// <summary>
        /// False with no current item. Otherwise it asks the download queue whether the row's URL
        /// is pending or active.
        /// </summary>
        public bool CanCancelDownload
        {
            get
            {
                if (CurrentItem == null) return false;
                return fAssetDownload.IsPendingOrActive(CurrentItem.Data.URL);
            }
        }

        public void CancelDownload()
        {
            if (CurrentItem == null) return;

            WNavTreeItem data = CurrentItem.Data;
            if (fAssetDownload.IsPendingOrActive(data.URL)) fAssetDownload.Cancel(data.URL);
        }

        /// <summary>
        /// Requires a current item and returns early when the network monitor reports offline. The
        /// rest runs later on the dispatcher with the row data captured now.
        /// </summary>
        public void DownloadAsset()
        {
            WNavTreeItem data = CurrentItem.Data;
            if (!fNetMon.IsOnline(true)) return;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<WNavTreeItem>(delegate (WNavTreeItem param)
            {
                // Check if there are title collisions
                if (File.Exists(fPrefs.DefaultContentFolderPath + param.URL))
                {
                    string type = fAssetManager.GetKind(param.URL);

                    MessageViewModel messageViewModel = IoC.Get<MessageViewModel>();
                    messageViewModel.DisplayName = string.Format(Properties.Resources.ReplaceAssetTitle, type);
                    messageViewModel.Instruction = string.Format(Properties.Resources.ReplaceAssetMessage, type);

                    messageViewModel.AcceptText = Properties.Resources.Yes;
                    messageViewModel.CancelText = Properties.Resources.No;
                    IWindowManager wm = IoC.Get<IWindowManager>();

                    bool? result = wm.ShowDialog(messageViewModel);
                    // Only an explicit Yes proceeds. No, or closing the dialog, which yields false
                    // or null, abandons the download.
                    if (result != true) return;
                }

                try
                {
                    // The false flag is the only difference from DownloadAssetInternal. A failure
                    // to queue is logged and otherwise ignored.
                    fAssetDownload.AddDownload(param.URL, false);
                }
                catch (Exception e)
                {
                    fLog.Error("Download operation failed for {0}", param.URL);
                    fLog.Error(e);
                }
            }), data);
        }

        /// <summary>
        /// Same flow as DownloadAsset, including the offline check and replace prompt, but queues
        /// the download with the flag set to true.
        /// </summary>
        public void DownloadAssetInternal()
        {
            WNavTreeItem data = CurrentItem.Data;
            if (!fNetMon.IsOnline(true)) return;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<WNavTreeItem>(delegate(WNavTreeItem param)
            {
                // Check if there are title collisions
                if (File.Exists(fPrefs.DefaultContentFolderPath + param.URL))
                {
                    string type = fAssetManager.GetKind(param.URL);

                    MessageViewModel messageViewModel = IoC.Get<MessageViewModel>();
                    messageViewModel.DisplayName = string.Format(Properties.Resources.ReplaceAssetTitle, type);
                    messageViewModel.Instruction = string.Format(Properties.Resources.ReplaceAssetMessage, type);

                    messageViewModel.AcceptText = Properties.Resources.Yes;
                    messageViewModel.CancelText = Properties.Resources.No;
                    IWindowManager wm = IoC.Get<IWindowManager>();

                    bool? result = wm.ShowDialog(messageViewModel);
                    if (result != true) return;
                }

                try
                {
                    fAssetDownload.AddDownload(param.URL,true);
                }
                catch (Exception e)
                {
                    fLog.Error("Download operation failed for {0}", param.URL);
                    fLog.Error(e);
                }
            }), data);
        }

        /// <summary>
        /// Publishes a version check for the current row against the public redirector. It does
        /// nothing with no current item or when offline.
        /// </summary>
        public void AssetVersionCheck()
        {
            if (CurrentItem == null || !fNetMon.IsOnline(true)) return;

            WNavTreeItem data = this.CurrentItem.Data;
            this.fEventAggregator.Publish(new AssetVersionCheckEvent(data.URL, fAssetManager.RedirectorURL, false, true));
        }
        /// <summary>
        /// Same as AssetVersionCheck, but uses the internal redirector URL and sets the first flag
        /// of the event to true.
        /// </summary>
        public void AssetVersionCheckInternal()
        {
            if (CurrentItem == null || !fNetMon.IsOnline(true)) return;

            WNavTreeItem data = this.CurrentItem.Data;
            this.fEventAggregator.Publish(new AssetVersionCheckEvent(data.URL, fAssetManager.InternalRedirectorURL, true, true));
        }

        /// <summary>
        /// False with no current item. Otherwise it asks the copy controller whether the row's URL
        /// is pending or active.
        /// </summary>
        public bool CanCancelCopyFile
        {
            get
            {
                if (CurrentItem == null) return false;
                WNavTreeItem data = CurrentItem.Data;
                return fCopyFile.IsPendingOrActive(data.URL);
            }
        }

        public void CancelCopyFile()
        {
            if (CurrentItem == null) return;
            WNavTreeItem data = CurrentItem.Data;
            if (fCopyFile.IsPendingOrActive(data.URL)) fCopyFile.Cancel(data.URL);
        }

        /// <summary>
        /// Clipboard calls can throw, for example when another process holds the clipboard, so
        /// failures are logged and ignored.
        /// </summary>
        public void CopyUrl()
        {
            try
            {
                if (CurrentItem != null) Clipboard.SetDataObject(CurrentItem.Data.CopyableURL);
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }

        public void RemoveItem()
        {
            RemoveCustomItem();
        }

        /// <summary>
        /// Puts the title as plain text and the URL under the UniformResourceLocator format in one
        /// data object, so each paste target can pick the format it accepts.
        /// </summary>
        public void CopyFile()
        {
            try
            {
                if (CurrentItem != null)
                {
                    DataObject dataObject = new DataObject();
                    WNavTreeItem data = CurrentItem.Data;
                    dataObject.SetData(DataFormats.Text, data.Title);
                    dataObject.SetData("UniformResourceLocator", data.URL);
                    Clipboard.SetDataObject(dataObject);
                }
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }

        /// <summary>
        /// An unchanged single-category selection skips the reload. Any other selection is stored,
        /// passed to the list manager, scanned for the download and highlighter flags, and
        /// reloaded.
        /// </summary>
        public void SetCategories(ArrayList inCategories)
        {
            if (IsSameCategories(inCategories))
            {
                fLog.Verbose("AssetTitles::SetCategories - Skip reload of asset list. Category has not changed.");
                return;
            }

            fLog.Verbose("AssetTitles::SetCategories - Load asset list.");

            fCategories = inCategories ?? new ArrayList();
            BookListManager.Categories = fCategories;
            fIncludesDownloadCategory = false;
            fOnlyHighlighterCategories = true;

            foreach (WNavTreeItem item in fCategories)
            {
                if (item.IsDownloadsCategory) fIncludesDownloadCategory = true;
                if (!(item.IsMarkerItem || item.IsMarkerGroupCategory)) fOnlyHighlighterCategories = false;
            }

            LoadAssetList();
        }

        /// <summary>
        /// Reports a match when both lists are null, or when both hold exactly one equal category.
        /// A selection of two or more categories never matches, so it always reloads.
        /// </summary>
        private bool IsSameCategories(IList inCategories)
        {
            if (inCategories == null && fCategories == null) return true;

            return inCategories != null &&
                   fCategories != null &&
                   inCategories.Count == 1 &&
                   fCategories.Count == 1 &&
                   inCategories[0].Equals(fCategories[0]);
        }


        /// <summary>
        /// Works only when the current row belongs to a manageable collection among the selected
        /// categories. The user is asked first unless the "WarnOnDeleteItem" preference, default
        /// true, was turned off.
        /// </summary>
        public void RemoveCustomItem()
        {
            bool itemWasRemoved = false;
            bool itemIsSelected = CustomItemIsSelected();
            // Should we prompt for remove?
            if (itemIsSelected && fPrefs.GetBooleanValue("WarnOnDeleteItem", true))
            {
                MessageViewModel messageViewModel = IoC.Get<MessageViewModel>();
                messageViewModel.DisplayName = Properties.Resources.DeleteItemTitle;
                messageViewModel.Description = Properties.Resources.DeleteItemLine1;
                messageViewModel.CancelText = Properties.Resources.Cancel;
                messageViewModel.AcceptText = Properties.Resources.Delete;
                messageViewModel.CheckboxText = Properties.Resources.DoNotAsk;

                IWindowManager wm = IoC.Get<IWindowManager>();
                bool? result = wm.ShowDialog(messageViewModel);
                // Any answer other than an explicit accept cancels the removal by clearing the
                // flag that guards the loop below.
                if (result != true)
                {
                    itemIsSelected = false;
                }
                else
                {
                    // Ticking the checkbox while accepting turns the prompt off for later
                    // removals.
                    if (messageViewModel.CheckboxValue == true) fPrefs.SetValue("WarnOnDeleteItem", false);
                }
            }

            if (itemIsSelected)
            {
                // RemoveItem is called on every manageable collection in the selection, and
                // CollectionChangedEvent is published once for each of them.
                foreach (WNavTreeItem item in fCategories)
                {
                    if (item.IsManageableCollection && CurrentItem != null)
                    {
                        itemWasRemoved = true;
                        item.RemoveItem(CurrentItem.Data);
                        fEventAggregator.Publish(new CollectionChangedEvent(item));
                    }
                }
            }

            if (itemWasRemoved) LoadAssetList();
        }

        /// <summary>
        /// Returns null for a null or empty URL or for a URL not in the list. A hit from the linear
        /// scan is cached, so later events for the same URL skip the scan. With duplicate URLs the
        /// first row in list order is the one cached.
        /// </summary>
        private AssetItemViewModel GetItem(string inUrl)
        {
            AssetItemViewModel vm = null;
            if (string.IsNullOrEmpty(inUrl)) return null;

            if (fAssetDict.ContainsKey(inUrl))
            {
                vm = fAssetDict[inUrl];
            }
            else
            {
                foreach (AssetItemViewModel avm in Items)
                {
                    if (avm.Data.URL.Equals(inUrl))
                    {
                        vm = avm;
                        fAssetDict.Add(inUrl, avm);
                        break;
                    }
                }
            }

            return vm;
        }

        /// <summary>
        /// Rebuilds the menu from scratch for the current row. With no row the menu is empty.
        /// </summary>
        private void RefreshContextItems()
        {
            List<MenuItemViewModel> items = new List<MenuItemViewModel>();

            if (CurrentItem != null)
            {
                WNavTreeItem data = CurrentItem.Data;

                // Download and version-check entries appear only for redirectors that are
                // configured, so with neither set those entries are left out.
                bool hasVersionCheckUrl = !string.IsNullOrWhiteSpace(this.fAssetManager.RedirectorURL);
                bool hasInternalVersionCheckUrl = !string.IsNullOrWhiteSpace(this.fAssetManager.InternalRedirectorURL);

                // Vital books: a pending download offers Cancel. Otherwise, if not expired, a
                // missing file offers downloads and a present file offers version checks. Copy,
                // info and Explorer entries follow on their own flags.
                if (fAssetManager.IsVitalBook(data.URL))
                {
                    if (fAssetDownload.IsPendingOrActive(data.URL))
                    {
                        items.Add(new MenuItemViewModel(Properties.Resources.CancelThisDownload, delegate(object param) { CancelDownload(); }));
                    }
                    else if (!fAssetManager.HasExpired(data.URL))
                    {
                        if (!fAssetManager.AssetExists(data.URL))
                        {
                            if (hasVersionCheckUrl)
                            {
                                items.Add(new MenuItemViewModel(Properties.Resources.DownloadLatestVersionOfBook, delegate (object param) { DownloadAsset(); }));
                            }

                            if (hasInternalVersionCheckUrl)
                            {
                                items.Add(new MenuItemViewModel(Properties.Resources.DownloadLatestVersionOfBookInternal, delegate (object param) { DownloadAssetInternal(); }));
                            }
                        }
                        else
                        {
                            if (hasVersionCheckUrl)
                            {
                                items.Add(new MenuItemViewModel(Properties.Resources.CheckForNewVersionOfBook, delegate (object param) { this.AssetVersionCheck(); }));
                            }

                            if (hasInternalVersionCheckUrl)
                            {
                                items.Add(new MenuItemViewModel(Properties.Resources.CheckForNewVersionOfBookInternal, delegate (object param) { this.AssetVersionCheckInternal(); }));
                            }
                        }
                    }

                    if (CanCancelCopyFile)
                    {
                        items.Add(new MenuItemViewModel(Properties.Resources.CancelFileCopy, delegate(object param) { CancelCopyFile(); }));
                    }

                    if (CanShowAssetInfo)
                    {
                        items.Add(new MenuItemViewModel(Properties.Resources.ShowBookInformation, delegate(object param) { ShowAssetInfo(); }));
                    }

                    if (CanShowInExplorer)
                    {
                        items.Add(new MenuItemViewModel(Properties.Resources.ShowInExplorer, delegate(object param) { ShowInExplorer(); }));
                    }
                }
                else if (data.URL.StartsWith("http") || data.URL.StartsWith("https"))
                {
                    items.Add(new MenuItemViewModel(Properties.Resources.CopyURL, delegate(object param) { CopyUrl(); }));
                }
                else
                {
                    // Other assets get download and version entries only when a license is held,
                    // with the same pending, expired and exists rules as vital books.
                    if (fAssetManager.HaveLicenseFor(data.URL))
                    {
                        if (fAssetDownload.IsPendingOrActive(data.URL))
                        {
                            items.Add(new MenuItemViewModel(Properties.Resources.CancelThisDownload, delegate (object param) { CancelDownload(); }));
                        }
                        else if (!fAssetManager.HasExpired(data.URL))
                        {
                            if (!fAssetManager.AssetExists(data.URL))
                            {
                                if (hasVersionCheckUrl)
                                {
                                    items.Add(new MenuItemViewModel(Properties.Resources.DownloadLatestVersionOfAsset, delegate (object param) { DownloadAsset(); }));
                                }

                                if (hasInternalVersionCheckUrl)
                                {
                                    items.Add(new MenuItemViewModel(Properties.Resources.DownloadLatestVersionOfAssetInternal, delegate (object param) { DownloadAssetInternal(); }));
                                }
                            }
                            else
                            {
                                if (hasVersionCheckUrl)
                                {
                                    items.Add(new MenuItemViewModel(Properties.Resources.CheckForNewVersionOfAsset, delegate (object param) { this.AssetVersionCheck(); }));
                                }

                                if (hasInternalVersionCheckUrl)
                                {
                                    items.Add(new MenuItemViewModel(Properties.Resources.CheckForNewVersionOfAssetInternal, delegate (object param) { this.AssetVersionCheckInternal(); }));
                                }
                            }
                        }
                    }
                }

                // find parent category
                if (CustomItemIsSelected())
                {
                    items.Add(new MenuItemViewModel(Properties.Resources.RemoveCustomItem, delegate(object param) { RemoveItem(); }));
                }

                WBookRank bookRank = new WBookRank(data.URL);
                AddBookRankItemsToMenu(bookRank.Items, items);
            }

            ContextItems = new ReadOnlyCollection<MenuItemViewModel>(items);
        }

        /// <summary>
        /// Walks the rank tree depth first. Separators become empty items, parents become submenus,
        /// and leaves open an asset or a category. An AssetID of zero or more wins over a category
        /// id. Leaves with neither become text-only items.
        /// </summary>
        private void AddBookRankItemsToMenu(ArrayList items, List<MenuItemViewModel> list)
        {
            foreach (WBookRank item in items)
            {
                if (item.IsSeparator)
                {
                    list.Add(new MenuItemViewModel());
                }
                else if (item.HasChildren)
                {
                    MenuItemViewModel menuItem = new MenuItemViewModel(item.Text);
                    List<MenuItemViewModel> tempList = new List<MenuItemViewModel>();
                    AddBookRankItemsToMenu(item.Items, tempList);
                    menuItem.Items = new ReadOnlyCollection<MenuItemViewModel>(tempList);
                    list.Add(menuItem);
                }
                else if (item.AssetID >= 0)
                {
                    string url = fAssetManager.GetURL(item.AssetID);
                    list.Add(new MenuItemViewModel(item.Text, new ShowAssetCommand(fEventAggregator, url)));
                }
                else if (item.CategoryID >= 0)
                {
                    list.Add(new MenuItemViewModel(item.Text, new ShowCategoryCommand(fEventAggregator, item.CategoryID)));
                }
                else
                {
                    list.Add(new MenuItemViewModel(item.Text));
                }
            }
        }

        /// <summary>
        /// True when any manageable collection in the selection contains the current row. False
        /// with no current row or no such collection.
        /// </summary>
        public bool CustomItemIsSelected()
        {
            bool result = false;

            foreach (WNavTreeItem item in fCategories)
            {
                if (item.IsManageableCollection && CurrentItem != null && item.ContainsItem(CurrentItem.Data))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Saves the selection, asks the list manager to rebuild its results, replaces all rows and
        /// the cache, sorts, then reselects the saved book by BaseURL.
        /// </summary>
        private void LoadAssetList()
        {
            try
            {
                if (CurrentItem != null) SaveSelection();

                BookListManager.BuildResults();
                ArrayList bookList = BookListManager.BookList();

                fAssets.Clear();
                fAssetDict.Clear();

                foreach (WNavTreeItem data in bookList)
                {
                    AssetItemViewModel vm = IoC.Get<AssetItemViewModel>();
                    vm.Init(data, fCoverDownloadMgr);
                    fAssets.Add(vm);
                }

                SortAssets();

                RestoreSelection();
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }

            SetAssetListSummary();
            SetFooterViewModel();
        }

        /// <summary>
        /// Records the BaseURL of the current row, or empty when there is none. SelectBook compares
        /// on the same field.
        /// </summary>
        private void SaveSelection()
        {
            fCurrentBook = string.Empty;
            if (CurrentItem != null) fCurrentBook = CurrentItem.Data.BaseURL;
        }

        private void RestoreSelection()
        {
            if (!string.IsNullOrEmpty(fCurrentBook)) SelectBook(fCurrentBook);
        }

        /// <summary>
        /// Picks the first row whose BaseURL equals the given value. Both its IsSelected flag and
        /// CurrentItem are set, so the view and the setter's side effects agree.
        /// </summary>
        private void SelectBook(string uri)
        {
            foreach (AssetItemViewModel vm in Items)
            {
                if (uri.Equals(vm.Data.BaseURL))
                {
                    vm.IsSelected = true;
                    CurrentItem = vm;
                    break;
                }
            }
        }

        /// <summary>
        /// Appends a row for each entry BookList returns, without sorting or touching the cache.
        /// GetItem finds these rows through its linear fallback.
        /// </summary>
        private void IncrementalLoadAssetList()
        {
            ArrayList bookList = BookListManager.BookList();
            foreach (WNavTreeItem data in bookList)
            {
                AssetItemViewModel vm = IoC.Get<AssetItemViewModel>();
                vm.Init(data, fCoverDownloadMgr);
                fAssets.Add(vm);
            }

            SetAssetListSummary();
        }

        /// <summary>
        /// Picks the summary from the category count, whether search terms are set, and whether
        /// exactly one row is listed. For example, 3 rows across 2 categories with no search gives
        /// BookListStatus4 formatted with 3 and 2.
        /// </summary>
        private void SetAssetListSummary()
        {
            if (fCategories == null || fCategories.Count == 0)
            {
                Summary = Properties.Resources.NoCategorySelected;
                return;
            }

            if (fAssets == null) return;

            if (fCategories.Count == 1)
            {
                // A single category that is not a WNavTreeItem leaves the summary as it was.
                WNavTreeItem item = fCategories[0] as WNavTreeItem;
                if (item == null) return;

                string name = item.Title;
                if (HasSearchTerms())
                {
                    Summary = fAssets.Count == 1 ? string.Format(Properties.Resources.SearchStatus1, name) : string.Format(Properties.Resources.SearchStatus2, fAssets.Count, name);
                }
                else
                {
                    Summary = fAssets.Count == 1 ? string.Format(Properties.Resources.BookListStatus1, name) : string.Format(Properties.Resources.BookListStatus2, fAssets.Count, name);
                }
            }
            else
            {
                if (HasSearchTerms())
                {
                    Summary = fAssets.Count == 1 ? string.Format(Properties.Resources.SearchStatus3, fCategories.Count) : string.Format(Properties.Resources.SearchStatus4, fAssets.Count, fCategories.Count);
                }
                else
                {
                    Summary = fAssets.Count == 1 ? string.Format(Properties.Resources.BookListStatus3, fCategories.Count) : string.Format(Properties.Resources.BookListStatus4, fAssets.Count, fCategories.Count);
                }
            }
        }

        /// <summary>
        /// Overall progress counts finished files plus the fraction of the active one. With count
        /// 4, remaining 3 and inProgress 0.5, pos is 1.5 and the bar shows 37, since 37.5 is
        /// truncated. An empty queue hides the bar and re-chooses the footer.
        /// </summary>
        private void UpdateDownloadStatus(float inProgress)
        {
            int remaining = fAssetDownload.Remaining;
            int count = fAssetDownload.Count;

            if (count > 0 && remaining > 0)
            {
                float pos = (count - remaining) + inProgress;
                int percent = (int)(100 * pos / count);

                Progress = percent;
                HasProgress = true;
            }
            else
            {
                HasProgress = false;
                SetFooterViewModel();
            }

            // While the queue is busy the summary shows queue status. One file left, several files
            // left, and none left each use their own resource string. When idle it returns to the
            // asset list summary.
            if (fAssetDownload.Busy)
            {
                if (remaining == 1)
                    Summary = Properties.Resources.DownloadStatus1;
                else if (remaining > 0)
                    Summary = string.Format(Properties.Resources.DownloadStatus2, remaining);
                else
                    Summary = Properties.Resources.DownloadStatus3;
            }
            else
            {
                SetAssetListSummary();
            }
        }

        /// <summary>
        /// Same arithmetic as UpdateDownloadStatus on the copy queue. When the queue is empty it
        /// also re-chooses the header, since the copy info header may no longer apply.
        /// </summary>
        private void UpdateCopyStatus(float inProgress)
        {
            int remaining = fCopyFile.Remaining;
            int count = fCopyFile.Count;

            if (count > 0 && remaining > 0)
            {
                float pos = (count - remaining) + inProgress;
                int percent = (int)(100 * pos / count);

                Progress = percent;
                HasProgress = true;
            }
            else
            {
                HasProgress = false;
                SetFooterViewModel();
                SetHeaderViewModel();
            }

            if (fCopyFile.Busy)
            {
                if (remaining == 1)
                    Summary = Properties.Resources.CopyStatus1;
                else if (remaining > 0)
                    Summary = string.Format(Properties.Resources.CopyStatus2, remaining);
                else
                    Summary = Properties.Resources.CopyStatus3;
            }
            else
            {
                SetAssetListSummary();
            }
        }

        /// <summary>
        /// Reads the terms held by the list manager, not the search object, and creates the manager
        /// if needed. Null or empty terms count as no search.
        /// </summary>
        private bool HasSearchTerms()
        {
            WSearchTerms searchTerms = BookListManager.SearchTerms;
            return searchTerms != null && !searchTerms.IsEmpty();
        }

        /// <summary>
        /// The header is, in order of priority: a busy license update, then copy info when
        /// SetCategory accepts the selection, otherwise nothing.
        /// </summary>
        private void SetHeaderViewModel()
        {
            if (fUpdateLicenseViewModel != null && fUpdateLicenseViewModel.IsBusy)
            {
                HeaderViewModel = fUpdateLicenseViewModel;
            }
            else if (fCopyInfoViewModel.SetCategory(fCategories))
            {
                HeaderViewModel = fCopyInfoViewModel;
            }
            else
            {
                HeaderViewModel = null;
            }
        }

        /// <summary>
        /// Footer priority: a search message, then a message for the current row, then the personal
        /// highlighter panel, then the guest highlighter panel, otherwise nothing. Each Set call
        /// decides whether its view model applies. Calling Search here creates the search object if
        /// needed.
        /// </summary>
        private void SetFooterViewModel()
        {
            if (fMessageViewModel.SetSearch(Search))
            {
                FooterViewModel = fMessageViewModel;
            }
            else if (fMessageViewModel.SetItem(CurrentItem))
            {
                FooterViewModel = fMessageViewModel;
            }
            else if (fMyHighlighterViewModel.SetCategory(fCategories))
            {
                FooterViewModel = fMyHighlighterViewModel;
            }
            else if (fGuestHighlighterViewModel.SetCategory(fCategories))
            {
                FooterViewModel = fGuestHighlighterViewModel;
            }
            else
            {
                FooterViewModel = null;
            }
        }

        /// <summary>
        /// Detaches every handler wired by the lazy properties, then drops the search and disposes
        /// the list manager. Both are rebuilt with fresh handlers on next access.
        /// </summary>
        private void ClearAssetListManager()
        {
            if (fBookListManager != null)
            {
                fSearch.SearchCleared -= OnSearchCleared;
                fSearch.SearchCanceled -= OnSearchCanceled;
                fSearch.AsyncTaskStart -= OnBeforeSearch;
                fSearch.AsyncTaskEnd -= OnAfterSearch;
                fSearch.AsyncTaskProgress -= OnSearchProgress;
                fBookListManager.AddAutocompleteResult -= OnAddAutocompleteResult;
                fBookListManager.ClearAutocompleteResults -= OnClearAutocompleteResult;
                fSearch = null;
                fBookListManager.Dispose();
                fBookListManager = null;
            }
        }

        /// <summary>
        /// Reorders the bound rows in place by the chosen key. RecentlyViewed puts the latest
        /// access first.
        /// </summary>
        private void SortAssets()
        {
            switch (SortSelection.GetValue())
            {
                case SortOption.Title:
                    fAssets.Sort(x => x.Title);
                    break;

                case SortOption.Author:
                    fAssets.Sort(x => x.Author);
                    break;

                case SortOption.RecentlyViewed:
                    fAssets.ReverseSort(x => x.LastAccessTime);
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// Releases the copy info view model and the list manager and search. A later access to
        /// either lazy property creates new instances.
        /// </summary>
        public void FreeResources()
        {
            if (fCopyInfoViewModel != null) fCopyInfoViewModel.FreeResources();
            ClearAssetListManager();
        }

        /// <summary>
        /// Reloads when any selected category is locally added, or is a bookshelf collection with
        /// the changed item's CategoryID. The loop does not stop at the first match, but a single
        /// reload follows in either case.
        /// </summary>
        public void Handle(CollectionChangedEvent message)
        {
            bool found = false;
            WNavTreeItem item = message.Item;

            foreach (WNavTreeItem category in fCategories)
            {
                if (category.IsLocallyAddedCategory
                    || (category.IsBookshelfCollection && category.CategoryID == item.CategoryID))
                {
                    found = true;
                }
            }

            if (found) LoadAssetList();
        }
    }
}
