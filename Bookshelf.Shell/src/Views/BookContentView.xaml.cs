/*
 * Hosts one open book and wires it to its BookViewModel. When the DataContext becomes a
 * BookViewModel, InitBookView builds a viewer once: a PDFBookViewer for picture books, or the EPUB
 * view model backed by a web browser control. It stores that object in fBookViewer and in narrower
 * capability fields for zoom, text resizing, outline, fast highlighting and speech. Location,
 * view-mode, tooltip and copy-limit events from the viewer flow back into the view model.
 * Table-of-contents, figure, bookmark, term and note selections, plus the WPF command handlers,
 * drive the viewer through GoToBookLocation and the capability fields. The first Loaded event
 * performs the initial navigation, and closing the parent window detaches handlers and disposes
 * the viewer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.Browser;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Forms;
using Bookshelf.Shell.ViewModels;
using Bookshelf.Shell.Monitors;
using JalreRio.Core;

namespace Bookshelf.Shell.Views
{
    // For the BookContentView, there is one Book and one BookViewModel.

    public partial class BookContentView : UserControl,
        IHandle<BookNavigateEvent>,
        IHandle<BookColorChangedEvent>,
        IHandle<NetworkAvailabilityEvent>
    {
        /// <summary>
        /// Width given to the navigation column while navigation is hidden, so the book area takes
        /// the whole row.
        /// </summary>
        private readonly GridLength fZeroLength = new GridLength(0);
        
        /// <summary>
        /// Services are resolved once from the IoC container in the constructor and kept for the
        /// view's lifetime.
        /// </summary>
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly ImageResource fImageResource;
        private readonly WRecentSearches fRecentSearches;
        private readonly WViewerPrefs fPrefs;
        private readonly NetworkMonitor fNetworkMonitor;
        private readonly ToolTipManager fToolTipMgr;

        /// <summary>
        /// The book being shown, either the picture book or the EPUB book, set in InitBookView;
        /// BookLocation factories take it to turn links, element ids, annotations and page labels
        /// into locations.
        /// </summary>
        private IBook fBook;
        /// <summary>
        /// The active viewer; it is null before InitBookView and after the parent window closes,
        /// which is why nearly every handler checks it first.
        /// </summary>
        private IBookViewer fBookViewer;
        /// <summary>
        /// Text-resize capability; only the EPUB branch of InitBookView sets it, so for picture
        /// books zooming relies on fZoomView alone.
        /// </summary>
        private IResizeText fResizeText;
        /// <summary>
        /// Zoom capability; both InitBookView branches point it at the same object as fBookViewer
        /// and hand it to the view model through SetZoomController.
        /// </summary>
        private IZoom fZoomView;
        /// <summary>
        /// Outline capability; only the EPUB branch sets it, so the outline and page-number
        /// commands stay disabled for picture books.
        /// </summary>
        private IOutlineControl fOutlineControl;
        private IFastHighlights fFastHighlight;
        private ITextToSpeech fTextToSpeech;
        /// <summary>
        /// Created per book with the ISBN in InitBookView; each location change calls LoadPage with
        /// an encoded view address and then ViewPage with the page label, and window close calls
        /// CloseBook.
        /// </summary>
        private WBookPageViewRecorder fPageViewRecorder;
        /// <summary>
        /// Set by NavBack so that the next Jump steps forward again, returning to where the back
        /// step started.
        /// </summary>
        private bool fJumpForward;
        /// <summary>
        /// Set by the table-of-contents handlers just before they move the viewer. The next
        /// location change then calls SyncSection instead of SetLocation and clears the flag, so a
        /// move that the table of contents caused is not pushed back into it as a new location.
        /// </summary>
        private bool fSyncAction;
        /// <summary>
        /// True until the first Loaded event. While it is set, GoToLink refuses to navigate and
        /// DoCommonLocationChangeUpkeep skips its work.
        /// </summary>
        private bool fLoading;
        /// <summary>
        /// True until the viewer's first Loaded event, so OnBookViewerLoaded copies the viewer
        /// state into the view model only once.
        /// </summary>
        private bool fHostLoading;
        /// <summary>
        /// Navigation column width remembered while the column is collapsed. It is restored when
        /// navigation is shown again and is seeded from the persisted "Split1" value.
        /// </summary>
        private GridLength fCurrentValue;

        public BookContentView()
        {
            // Builds the XAML-named elements such as fNavColumn, fBookBorder, fSearch and
            // fCurrentPageBox, which every handler below uses.
            InitializeComponent();
            fLog = IoC.Get<ILogEx>();
            fEventAggregator = IoC.Get<IEventAggregator>();
            fImageResource = IoC.Get<ImageResource>();
            fRecentSearches = IoC.Get<WRecentSearches>();
            fPrefs = IoC.Get<WViewerPrefs>();
            fNetworkMonitor = IoC.Get<NetworkMonitor>();
            fToolTipMgr = new ToolTipManager(fLog);

            // These three flags start in their pre-load state; OnBookContentViewLoaded and
            // OnBookViewerLoaded each clear theirs once.
            fJumpForward = false;
            fLoading = true;
            fHostLoading = true;

            // Registers this view with the aggregator for the three IHandle interfaces it
            // implements: book navigation, book color and network availability messages.
            fEventAggregator.Subscribe(this);

            // Setup happens in two stages: a DataContext change creates the viewer, and the later
            // Loaded event performs the first navigation.
            DataContextChanged += OnDataContextChanged;
            Loaded += OnBookContentViewLoaded;
        }

        #region Setup and Destroy

        /// <summary>
        /// Shows or hides the navigation pane to match vm.ShowNavigation. Hiding stores the current
        /// width in fCurrentValue before setting it to zero, and showing writes it back. For
        /// example, hiding a 320-pixel column stores 320 and sets the width to 0, and showing it
        /// again sets 320. MinWidth is 50 only while visible so the splitter cannot drag the pane
        /// to nothing, and 0 while hidden so the zero width is allowed.
        /// </summary>
        private void CheckShowNavigation()
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (vm.ShowNavigation)
            {
                fNavColumn.Width = fCurrentValue;
                fNavColumn.MinWidth = 50;
                fNavSplitter.Visibility = Visibility.Visible;
                fNavView.Visibility = Visibility.Visible;
            }
            else
            {
                fCurrentValue = fNavColumn.Width;
                fNavColumn.MinWidth = 0;
                fNavColumn.Width = fZeroLength;
                fNavSplitter.Visibility = Visibility.Collapsed;
                fNavView.Visibility = Visibility.Collapsed;
            }

            // The book area's size has changed, so the viewer is asked to redraw.
            if (fBookViewer != null)
                fBookViewer.Invalidate();
        }

        /// <summary>
        /// Pushes vm.ShowOutline to both the viewer's outline control (EPUB only) and the
        /// table-of-contents view model so the two stay in step.
        /// </summary>
        private void UpdateShowOutline()
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (fOutlineControl != null)
                fOutlineControl.ShowOutline = vm.ShowOutline;

            vm.TableOfContentsViewModel.ShowOutline = vm.ShowOutline;
        }

        /// <summary>
        /// Same pattern as UpdateShowOutline, applied to the page-number setting.
        /// </summary>
        private void UpdateShowPageNumbers()
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (fOutlineControl != null)
                fOutlineControl.ShowPageNumbers = vm.ShowPageNumbers;

            vm.TableOfContentsViewModel.ShowPageNumbers = vm.ShowPageNumbers;
        }

        /// <summary>
        /// WPF can raise Loaded more than once. The fLoading guard makes the initial navigation,
        /// pending search and window-close hookup run only the first time.
        /// </summary>
        private void OnBookContentViewLoaded(object sender, RoutedEventArgs e)
        {
            if (fLoading)
            {
                // The flag is cleared before GoToInitialLocation because GoToLink refuses to
                // navigate while fLoading is still true.
                fLoading = false;
                GoToInitialLocation();
                var vm = DataContext as BookViewModel;
                // A search already stored on the view model, for example one carried in with a
                // deep link, is applied right after the initial navigation.
                if ((vm != null) && vm.HasSearch())
                    OnSearch(this, e);

                // GetWindow returns null when the view is not hosted in a window; in that case no
                // teardown hook is attached.
                var parentWindow = Window.GetWindow(this);
                if (parentWindow != null)
                    parentWindow.Closed += OnParentWindowClosed;
            }
        }

        /// <summary>
        /// Pressing Enter in the page box commits the typed page label; marking the event handled
        /// stops further key processing.
        /// </summary>
        private void OnPageBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (((e.Key == Key.Return) || (e.Key == Key.Return)))
            {
                GoToPage(fCurrentPageBox.Text);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Leaving the page box also commits whatever label was typed, so the same label may be
        /// sent twice when Enter is followed by a focus change.
        /// </summary>
        private void OnPageBoxLostFocus(object sender, EventArgs e)
        {
            GoToPage(fCurrentPageBox.Text);
        }

        /// <summary>
        /// Tears the view down when its window closes. It unhooks itself from Closed, detaches the
        /// viewer handlers, clears the selected pane, removes the viewer visuals and disposes the
        /// viewer. It then drops the capability references, closes the page-view recorder and
        /// finally releases the DataContext and the book.
        /// </summary>
        private void OnParentWindowClosed(object sender, EventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
                window.Closed -= OnParentWindowClosed;

            var vm = DataContext as BookViewModel;
            // ClearEventHandlers also removes OnDataContextChanged, so setting DataContext to null
            // below does not run that handler.
            ClearEventHandlers(vm);
            vm.SelectedDataViewModel = null;
            // Removes the viewer's content element and children from the host panel before the
            // viewer itself is disposed.
            fBookBorder.Children.Clear();
            if (fBookViewer != null)
            {
                fBookViewer.Dispose();
                fBookViewer = null;
            }

            fResizeText = null;
            fZoomView = null;
            fOutlineControl = null;
            fFastHighlight = null;
            fTextToSpeech = null;
            fPageViewRecorder.CloseBook();
            fSearch.Suggestions = null;

            DataContext = null;
            fBook = null;
        }

        #endregion Setup and Destroy

        #region Event Handlers

        /// <summary>
        /// A null new context only detaches the property listener from the old view model. A
        /// BookViewModel runs InitBookView, which returns early if a viewer already exists. Then
        /// the navigation pane is applied and the persistence and property events are hooked.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
            {
                vm = e.OldValue as BookViewModel;
                if (vm != null)
                    vm.PropertyChanged -= OnPropertyChanged;
                return;
            }

            // InitBookView runs first so that CheckShowNavigation's Invalidate call reaches the
            // newly created viewer.
            InitBookView();
            CheckShowNavigation();
            vm.PersistState.LoadStateEvent += OnRestoreState;
            vm.PersistState.SaveStateEvent += OnSaveState;
            vm.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Maps the three view-model property names that affect this view onto their update
        /// methods; other property names are ignored.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ShowNavigation"))
                CheckShowNavigation();
            if (e.PropertyName.Equals("ShowOutline"))
                UpdateShowOutline();
            if (e.PropertyName.Equals("ShowPageNumbers"))
                UpdateShowPageNumbers();
        }

        /// <summary>
        /// Copies the view model's search terms into the table-of-contents, notes, figures and
        /// terms lists and refreshes suggestions. A non-empty Smart query is recorded, opens the
        /// navigation pane and sends highlight results to the viewer. An empty query clears the
        /// viewer's search results.
        /// </summary>
        private void OnSearch(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            vm.TableOfContentsViewModel.SearchTerms = vm.SearchTerms;
            vm.NotesListViewModel.SearchTerms = vm.SearchTerms;
            vm.FigureListViewModel.SearchTerms = vm.SearchTerms;
            vm.TermsListViewModel.SearchTerms = vm.SearchTerms;

            vm.RefreshSuggestions();

            if (vm.SearchTerms.Smart.Length > 0) // Search
            {
                // Stores the query in the recent-search list under the "book" category before the
                // history list is refreshed from it.
                fRecentSearches.AddRecentlySearched(vm.SearchTerms.Smart, "book");
                vm.RefreshHistory();

                if (!vm.ShowNavigation)
                    vm.ShowNavigation = true;

                if (fBookViewer != null)
                {
                    // The results are converted from the table of contents' per-format hits. If
                    // the book is neither a picture book nor an EPUB, null is passed, which clears
                    // the highlights.
                    SearchResults results = null;
                    if (vm.IsPictureBook)
                        results = SearchResults.FromPictureBookSearchResults(vm.TableOfContentsViewModel.PictureBookSearchResults);
                    else if (vm.IsEPUBBook)
                        results = SearchResults.FromEPUBSearchResults(vm.TableOfContentsViewModel.EPUBBookSearchResults);
                    fBookViewer.SetSearchResults(results);
                }

                // Reports the ISBN and the table-of-contents hit count even when the ISBN is
                // empty; the analytics call below runs only when an ISBN is present.
                WBigBrother.SingleQuery(vm.ISBN, vm.TableOfContentsViewModel.BookHitCount);
                if (!string.IsNullOrEmpty(vm.ISBN))
                    WAnalyticsRecorder.RecordSearch(vm.ISBN, vm.SearchText);
            }
            else // Clear
            {
                if (fBookViewer != null)
                    fBookViewer.SetSearchResults(null);
            }
        }

        /// <summary>
        /// Moves the viewer to the selected table-of-contents entry. The entry can be an ordinary
        /// item or a search-result item, and any other kind sends BookLocation.NoLocation.
        /// fSyncAction is set even when nothing navigates and stays set until the next location
        /// change.
        /// </summary>
        private void OnTableOfContentsCurrentLocationChanged(object sender, EventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            // The flag must be set before GoToBookLocation so the location change that follows is
            // recognised as coming from the table of contents.
            fSyncAction = true;
            try
            {
                if ((vm.TableOfContentsViewModel.CurrentItem != null) && (fBookViewer != null))
                {
                    BookLocation location = BookLocation.NoLocation;

                    var viewModel = vm.TableOfContentsViewModel.CurrentItem as TableOfContentsItemViewModel;
                    if (viewModel != null)
                    {
                        location = viewModel.Location;
                    }
                    else
                    {
                        var searchResultViewModel = vm.TableOfContentsViewModel.CurrentItem as TableOfContentsSearchItemViewModel;
                        if (searchResultViewModel != null)
                            location = searchResultViewModel.Location;
                    }
                    fBookViewer.GoToBookLocation(location);
                }                  
            }
            catch (Exception ex)
            {
                // Navigation errors are logged and not shown, so a bad entry leaves the viewer
                // where it was.
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Moves to the current section's location. GetValue returning NoLocation means there is
        /// nothing to go to, and the viewer is then left alone.
        /// </summary>
        private void OnTableOfContentsSectionLocationChanged(object sender, EventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            fSyncAction = true;
            try
            {
                if ((vm.TableOfContentsViewModel.CurrentSection != null) && (fBookViewer != null))
                {
                    var loc = vm.TableOfContentsViewModel.CurrentSection.GetValue();
                    if (loc != BookLocation.NoLocation)
                        fBookViewer.GoToBookLocation(loc);
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Terms carry an element id, so showing a term is an element jump through GoToElement.
        /// </summary>
        private void OnShowTerm(object sender, EventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            TermItemViewModel term = vm.TermsListViewModel.CurrentItem;
            if (term != null)
                GoToElement(term.GetTermId());
        }

        /// <summary>
        /// Reacts only to a change of the figure list's CurrentItem; a null item, such as a cleared
        /// selection, does nothing.
        /// </summary>
        private void OnFigurePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (e.PropertyName.Equals("CurrentItem"))
            {
                FigureItemViewModel item = vm.FigureListViewModel.CurrentItem;
                if (item != null)
                    ShowFigure(item.Figure);
            }
        }

        /// <summary>
        /// Reacts only to a change of the bookmark list's CurrentItem, and hands the bookmark
        /// itself to the viewer.
        /// </summary>
        private void OnBookmarkPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (e.PropertyName.Equals("CurrentItem"))
            {
                BookmarkItemViewModel item = vm.BookmarkListViewModel.CurrentItem;
                if (item != null)
                    GoToBookmark(item.Bookmark);
            }
        }

        /// <summary>
        /// Reacts only to CurrentItem changes, and skips note items that have no annotation.
        /// </summary>
        private void OnNotesPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (e.PropertyName.Equals("CurrentItem"))
            {
                if (vm.NotesListViewModel.CurrentItem != null)
                {
                    WAnnotation an = vm.NotesListViewModel.CurrentItem.Annotation;
                    if (an != null)
                        GoToAnnotation(an);
                }
            }
        }

        /// <summary>
        /// Handles a link activated inside EPUB content; InitBookView subscribes it only in the
        /// EPUB branch. URL links are published as an ActivateLinkEvent with a new WSearchTerms
        /// built from the current terms. Internal links jump to the element id. Other link types
        /// are ignored.
        /// </summary>
        private void OnActivateLink(object sender, XREFInfo xi)
        {
            var vm = DataContext as BookViewModel;
            if ((vm == null) || (fBookViewer == null))
                return;

            try
            {
                switch (xi.GetXREFType())
                {
                    case XREFType.URL:
                        fEventAggregator.Publish(new ActivateLinkEvent(xi.HREF, new WSearchTerms(vm.SearchTerms)));
                        break;

                    case XREFType.INTERNAL:
                        fBookViewer.GoToBookLocation(BookLocation.FromElementID(fBook, xi.ElementID));
                        break;
                }
            }
            catch (Exception ex)
            {
                // On failure the inner exception's message is preferred, because it usually names
                // the real cause of a wrapped error.
                fLog.Error(ex);
                var message = IoC.Get<MessageViewModel>();
                message.DisplayName = Properties.Resources.OpenURLErrorTitle;
                message.Description = ((ex.InnerException != null) ? ex.InnerException.Message : ex.Message);
                IoC.Get<IWindowManager>().ShowDialog(message);
            }
        }

        /// <summary>
        /// Runs the shared upkeep, then records the page view for picture books. In facing-page
        /// mode a spread address is built when the neighbouring page exists. Left-to-right pairs
        /// the page with the next one, and right-to-left pairs it with the previous one.
        /// </summary>
        private void OnPictureBookLocationChanged(object sender, BookLocation bookLocation)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            DoCommonLocationChangeUpkeep(vm, bookLocation);

            string pageLabel = GetPageLabel(bookLocation);
            int lpageNum = 0;
            int rpageNum = 0;
            bool doubleView = false;
            string encodedURL = String.Empty;
            // Worked cases, with PageCount 10: left-to-right on page 4 gives "spread(pdf-index/4,
            // pdf-index/5)". Page 9 gives "pdf-index/9", because 10 is not below 10. Right-to-left
            // on page 0 gives a single page, because -1 is below 0.
            int pageNum = bookLocation.PDFLocation.Page;

            if (fBookViewer.ViewerMode == ViewerModeType.FacingPageMode)
            {
                //p1 t                  //p1 t
                //p2                    //p2                       
                //p3   LTR: (1, 2)      //p3  RTL: (2, 3)
                //p4                    //p4                       
                //p5                    //p5
                //p6                    //p6

                if (vm.IsRightToLeft == false &&
                    (pageNum + 1) < vm.PictureBook.PageCount)
                {
                    lpageNum = pageNum;
                    rpageNum = pageNum + 1;
                    doubleView = true;
                }

                if (vm.IsRightToLeft == true &&
                    (pageNum - 1) >= 0)
                {
                    rpageNum = pageNum;
                    lpageNum = rpageNum - 1;
                    doubleView = true;
                }
            }

            if (doubleView)
                encodedURL = string.Format("spread(pdf-index/{0}, pdf-index/{1})", lpageNum, rpageNum);
            else
                encodedURL = string.Format("pdf-index/{0}", pageNum);

            // A negative page index skips LoadPage, but ViewPage still records the label. Unlike
            // the shared upkeep, this recording also runs while fLoading is set.
            if (pageNum >= 0)
                fPageViewRecorder.LoadPage(encodedURL);

            fPageViewRecorder.ViewPage(pageLabel);
        }

        /// <summary>
        /// Shared work after any viewer location change: it syncs the table of contents, saves a
        /// bookmark, updates the page box and refreshes commands. It does nothing while loading or
        /// for an invalid location.
        /// </summary>
        private void DoCommonLocationChangeUpkeep(BookViewModel vm, BookLocation bookLocation)
        {
            if ((vm == null) || !bookLocation.IsValid() || fLoading)
                return;

            // A move that the table of contents caused only syncs the section. Any other move sets
            // the table of contents' location so its selection follows the reader.
            if (fSyncAction)
                vm.TableOfContentsViewModel.SyncSection();
            else
                vm.TableOfContentsViewModel.SetLocation(bookLocation);
            // The flag covers exactly one location change; clearing it here means later user
            // scrolling is treated as an ordinary move.
            fSyncAction = false;

            string pageLabel = GetPageLabel(bookLocation);
            // A bookmark is saved on every valid location change, which is what
            // GoToInitialLocation later reopens through GoToBookmark.
            if (fBookViewer != null)
                fBookViewer.SaveBookmark();

            fCurrentPageBox.Text = pageLabel;
            // Refreshes CanExecute for commands whose state depends on the location, such as
            // go-to-page and back and forward.
            CommandManager.InvalidateRequerySuggested(); // Controls goto page
        }

        /// <summary>
        /// Copies the view model's view flags into the viewer mode. The first true flag in this
        /// order wins, and the mode is left unchanged when none is set.
        /// </summary>
        private void OnViewChanged(object sender, EventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null || fBookViewer == null)
                return;

            if (vm.IsBrowserView)
                fBookViewer.ViewerMode = ViewerModeType.BrowserMode;
            else if (vm.IsColumnView)
                fBookViewer.ViewerMode = ViewerModeType.ColumnMode;
            else if (vm.IsReadingView)
                fBookViewer.ViewerMode = ViewerModeType.ReadingMode;
            else if (vm.IsContinuousView)
                fBookViewer.ViewerMode = ViewerModeType.ContinuousMode;
            else if (vm.IsSinglePageView)
                fBookViewer.ViewerMode = ViewerModeType.SinglePageMode;
            else if (vm.IsFacingPagesView)
                fBookViewer.ViewerMode = ViewerModeType.FacingPageMode;
        }

        /// <summary>
        /// EPUB counterpart of the picture-book handler. It records the EPUB view model's current
        /// URL and the page label for the location's CFI, with a blank label stored as an empty
        /// string.
        /// </summary>
        private void OnEPUBBookLocationChanged(object sender, BookLocation e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            DoCommonLocationChangeUpkeep(vm, e);

            string pageLabel = vm.EPUBBook.GetPageLabelForCFI(e.CFI);
            string viewUrl = vm.EPUBViewModel.CurrentUrl;

            if (string.IsNullOrWhiteSpace(pageLabel))
                pageLabel = string.Empty;

            fPageViewRecorder.LoadPage(viewUrl);
            fPageViewRecorder.ViewPage(pageLabel);
        }

        /// <summary>
        /// The command is created on first access and cached, so bindings always receive the same
        /// RelayCommand instance.
        /// </summary>
        private ICommand fHomeCommand;
        public ICommand HomeCommand
        {
            get { return fHomeCommand ?? (fHomeCommand = new RelayCommand(param => BookHome())); }
        }

        /// <summary>
        /// Each notes-ordering command switches the side pane to the notes list before sorting, so
        /// the re-sorted list is what the user sees.
        /// </summary>
        private ICommand fNotesOrderByLastModifiedCommand;
        public ICommand NotesOrderByLastModifiedCommand
        {
            get { return fNotesOrderByLastModifiedCommand ?? (fNotesOrderByLastModifiedCommand = new RelayCommand(param => ShowNotesOrderByLastModified())); }
        }

        /// <summary>
        /// Selects the notes pane, then sorts it by last-modified time.
        /// </summary>
        private void ShowNotesOrderByLastModified()
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            vm.SelectedDataViewModel = vm.NotesListViewModel;
            vm.NotesListViewModel.SortByLastModified();
        }

        private ICommand fNotesOrderByBookOrderCommand;
        public ICommand NotesOrderByBookOrderCommand
        {
            get { return fNotesOrderByBookOrderCommand ?? (fNotesOrderByBookOrderCommand = new RelayCommand(param => ShowNotesOrderByBookOrder())); }
        }

        /// <summary>
        /// Selects the notes pane, then sorts it in book order.
        /// </summary>
        private void ShowNotesOrderByBookOrder()
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            vm.SelectedDataViewModel = vm.NotesListViewModel;
            vm.NotesListViewModel.SortByBookOrder();
        }

        private ICommand fNotesOrderByHighlighterCommand;
        public ICommand NotesOrderByHighlighterCommand
        {
            get { return fNotesOrderByHighlighterCommand ?? (fNotesOrderByHighlighterCommand = new RelayCommand(param => ShowNotesOrderByHighlighter())); }
        }

        /// <summary>
        /// Selects the notes pane, then sorts it by highlighter.
        /// </summary>
        private void ShowNotesOrderByHighlighter()
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;
        
            vm.SelectedDataViewModel = vm.NotesListViewModel;
            vm.NotesListViewModel.SortByHighlighter();
        }

        private ICommand fNotesOrderByNoteCommand;
        public ICommand NotesOrderByNoteCommand
        {
            get { return fNotesOrderByNoteCommand ?? (fNotesOrderByNoteCommand = new RelayCommand(param => ShowNotesOrderByNote())); }
        }

        /// <summary>
        /// Selects the notes pane, then sorts it by note.
        /// </summary>
        private void ShowNotesOrderByNote()
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            vm.SelectedDataViewModel = vm.NotesListViewModel;
            vm.NotesListViewModel.SortByNote();
        }

        /// <summary>
        /// Routed CanExecute for back navigation. Handled is set so the query stops at this view.
        /// </summary>
        private void CanNavBack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanNavBack();
            e.Handled = true;
        }

        // Executed routed event handler for the command Backward.  Perform the 
        // command Backward here.
        private void GoBackExecute(object sender, ExecutedRoutedEventArgs e)
        {
            NavBack();
            e.Handled = true;
        }

        /// <summary>
        /// Routed CanExecute for forward navigation, with the same handling as CanNavBack.
        /// </summary>
        private void CanNavForward(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanNavForward();
            e.Handled = true;
        }

        // Executed routed event handler for the command Forward.  Perform the 
        // command Forward here.
        private void GoForwardExecute(object sender, ExecutedRoutedEventArgs e)
        {
            NavForward();
            e.Handled = true;
        }

        /// <summary>
        /// The jump-back command is enabled whenever Jump could move in either direction; see
        /// CanJump.
        /// </summary>
        private void CanJumpBack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanJump();
            e.Handled = true;
        }

        // Execute the Jump.
        private void JumpBackExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Jump();
            e.Handled = true;
        }

        /// <summary>
        /// Disabled without a view model or viewer; otherwise the viewer reports whether an earlier
        /// section exists.
        /// </summary>
        private void CanPreviousSection(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!(DataContext is BookViewModel) || fBookViewer == null)
                e.CanExecute = false;
            else
                e.CanExecute = fBookViewer.HasPreviousSection;
        }

        /// <summary>
        /// Passes the BookLocation.PreviousSection value instead of computing a location here,
        /// leaving the target to the viewer.
        /// </summary>
        private void PreviousSectionExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (fBookViewer != null)
            {
                fBookViewer.GoToBookLocation(BookLocation.PreviousSection);
            }
        }

        /// <summary>
        /// Mirror of CanPreviousSection for the following section.
        /// </summary>
        private void CanNextSection(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!(DataContext is BookViewModel) || fBookViewer == null)
                e.CanExecute = false;
            else
                e.CanExecute = fBookViewer.HasNextSection;
        }

        private void NextSectionExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (fBookViewer != null)
            {
                fBookViewer.GoToBookLocation(BookLocation.NextSection);
            }
        }

        /// <summary>
        /// Without a viewer, CanExecute keeps its default of false but the query is still marked
        /// handled.
        /// </summary>
        private void CopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (fBookViewer != null)
                e.CanExecute = fBookViewer.HasSelection();
            e.Handled = true;
        }

        private void ApplicationCommandsCopy(object sender, ExecutedRoutedEventArgs e)
        {
            if (fBookViewer != null)
                fBookViewer.CopySelection();
        }

        /// <summary>
        /// Printing needs a valid printer, a book with page numbers and a positive IsOnline(false)
        /// check. NetworkAvailabilityEvent re-runs this query when connectivity changes.
        /// </summary>
        private void PrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PrintManager.PrinterValid && (fBook.HasPageNumbers) && (fNetworkMonitor.IsOnline(false));
            e.Handled = true;
        }

        private void PageSetupExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // The page-setup dialog is posted to the dispatcher so it opens after the current
            // command routing has finished.
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => PrintManager.PageSetupDlg.ShowDialog()));
            e.Handled = true;
        }

        private void ApplicationCommandsPrint(object sender, ExecutedRoutedEventArgs e)
        {
            if (fBookViewer != null)
                fBookViewer.Print();

            e.Handled = true;
        }

        /// <summary>
        /// Select All is claimed only for the search box when it has focus and text, or for a
        /// focused note item in the navigation view. In other cases the query is left unhandled so
        /// other handlers can decide.
        /// </summary>
        private void SelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (fSearch.IsFocused && fSearch.Text.Length > 0)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
            else
            {
                System.Windows.Controls.ListViewItem item = FocusManager.GetFocusedElement(fNavView) as ListViewItem;
                if ((item != null) && (item.DataContext is NoteItemViewModel))
                {
                    e.CanExecute = true;
                    e.Handled = true;
                }
            }
        }

        private void ApplicationCommandsSelectAll(object sender, ExecutedRoutedEventArgs e)
        {
            if (fSearch.IsFocused && fSearch.Text.Length > 0)
            {
                fSearch.Focus();
                fSearch.SelectAll();
                e.Handled = true;
            }
            else
            {
                // Walks up the visual tree from the focused ListViewItem to its owning ListView so
                // the whole list can be selected; if no ListView is found, nothing happens.
                DependencyObject element = (FocusManager.GetFocusedElement(fNavView) as ListViewItem);
                while (element != null && !(element is ListView))
                    element = System.Windows.Media.VisualTreeHelper.GetParent(element);

                ListView parent = element as ListView;
                if (parent != null)
                {
                    parent.SelectAll();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The search command follows the search box's enabled state.
        /// </summary>
        private void SearchCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = fSearch.IsEnabled;
        }

        /// <summary>
        /// Opens the navigation pane first if it is hidden, so that the search box being focused is
        /// visible.
        /// </summary>
        private void SearchCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (!vm.ShowNavigation)
                vm.ToggleNavigation();

            fSearch.Focus();
        }

        /// <summary>
        /// Copying notes needs a current item in the notes list.
        /// </summary>
        private void CopyNotesCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            e.CanExecute = ((vm != null) && (vm.NotesListViewModel.CurrentItem != null));
            e.Handled = true;
        }

        /// <summary>
        /// Delegates to the notes list, which copies its selected highlights.
        /// </summary>
        private void CopyNotesExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            vm.NotesListViewModel.CopySelectedHighlights();
        }

        /// <summary>
        /// Used for commands that are always available; it also marks the query handled.
        /// </summary>
        private void AlwaysCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Only an outline control, which exists only for EPUB books, can report whether page
        /// numbers are available.
        /// </summary>
        private void CanShowPageNumbers(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((fOutlineControl != null) && fOutlineControl.CanShowPageNumbers());
            e.Handled = true;
        }

        /// <summary>
        /// Assumes DataContext is a BookViewModel; the direct cast throws otherwise. The toggle
        /// raises PropertyChanged, which reaches UpdateShowOutline.
        /// </summary>
        private void ShowOutlineExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((BookViewModel)DataContext).ToggleOutline();
            e.Handled = true;
        }

        /// <summary>
        /// Same precondition as ShowOutlineExecute; the toggle's PropertyChanged reaches
        /// UpdateShowPageNumbers.
        /// </summary>
        private void ShowPageNumbersExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((BookViewModel)DataContext).TogglePageNumbers();
            e.Handled = true;
        }

        /// <summary>
        /// A highlight can be made only when fast-highlight mode is off, at least one highlighter
        /// exists, and the viewer has a selection in a book that allows highlights. With no view
        /// model the method returns without marking the query handled.
        /// </summary>
        private void MakeHighlightCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            HighlighterListViewModel highlighter = vm.HighlightersViewModel;
            var noHighlighters = (highlighter.Highlighters.Count == 0);
            if (IsFastHighlightMode() || noHighlighters)
            {
                e.CanExecute = false;
            }
            else
            {
                if (fBookViewer != null)
                {
                    bool selectionExists = fBookViewer.HasSelection();
                    bool bookAllowsHighlights = fBookViewer.AllowHighlights();
                    e.CanExecute = selectionExists && bookAllowsHighlights;
                }
                else
                    e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Marks the command handled only when a viewer performed it.
        /// </summary>
        private void MakeHighlightExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (fBookViewer != null)
            {
                fBookViewer.MakeHighlight();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same as MakeHighlightExecute, but the viewer also opens a note for the new highlight.
        /// </summary>
        private void MakeNoteExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (fBookViewer != null)
            {
                fBookViewer.MakeHighlightWithNote();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the ordinary highlight command, no selection is needed. Fast mode only requires
        /// an existing highlighter and a book that allows highlights.
        /// </summary>
        private void FastHighlightCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
            {
                e.CanExecute = false;
                return;
            }
            HighlighterListViewModel highlighter = vm.HighlightersViewModel;
            if (highlighter.Highlighters.Count == 0)
            {
                e.CanExecute = false;
                return;
            }

            if (fBookViewer != null)
                e.CanExecute = fBookViewer.AllowHighlights();
            else
                e.CanExecute = false;
        }

        /// <summary>
        /// Toggles fast-highlight mode. Turning it on requires an active highlighter and first
        /// clears any selection.
        /// </summary>
        private void FastHighlightExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (IsFastHighlightMode())
            {
                SetFastHighlightMode(false);
            }
            else
            {
                if (vm.HighlightersViewModel.ActiveHighlighter != null)
                {
                    // (From the help system) If you turn on fast highlighting mode,
                    // then select text, you will need to click the
                    // fast highlighting button to turn off fast highlighting
                    // mode before creating a highlight.
                    if (fBookViewer != null && fBookViewer.HasSelection())
                        fBookViewer.ClearSelection();

                    SetFastHighlightMode(true);
                }
            }
            // MakeHighlightCanExecute depends on fast mode, so the command states are re-queried
            // after the toggle.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Commands are refreshed after adding a bookmark, because bookmark-dependent commands may
        /// change.
        /// </summary>
        private void MakeBookmarkExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (fBookViewer != null)
                fBookViewer.MakeBookmark();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Opens navigation if needed and selects the table-of-contents pane.
        /// </summary>
        private void ShowTableOfContentsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (!vm.ShowNavigation)
                vm.ToggleNavigation();

            vm.SelectedDataViewModel = vm.TableOfContentsViewModel;
            e.Handled = true;
        }

        /// <summary>
        /// Opens navigation if needed and selects the notes pane.
        /// </summary>
        private void ShowNotesExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (!vm.ShowNavigation)
                vm.ToggleNavigation();

            vm.SelectedDataViewModel = vm.NotesListViewModel;
            e.Handled = true;
        }

        /// <summary>
        /// Play and pause share one command; the refresh lets the stop and pause commands
        /// re-evaluate against the new speech state.
        /// </summary>
        private void PlayPauseSpeakExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (fTextToSpeech != null)
            {
                fTextToSpeech.PlayPauseSpeak();
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// After stopping, the command states are refreshed so play is offered again.
        /// </summary>
        private void StopSpeakExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (fTextToSpeech != null)
            {
                fTextToSpeech.StopSpeak();
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Speech commands stay disabled when the viewer offers no text-to-speech capability.
        /// </summary>
        private void PauseResumeSpeakCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((fTextToSpeech != null) && (fTextToSpeech.CanPlayPauseSpeak()));
        }

        private void StopSpeakCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((fTextToSpeech != null) && (fTextToSpeech.CanStopSpeak()));
        }

        /// <summary>
        /// Page jumps are allowed only when the current format reports page numbers. For a view
        /// model of neither format CanExecute stays at its default of false.
        /// </summary>
        private void CanGoToPage(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
            {
                e.CanExecute = false;
            }
            else if (vm.IsPictureBook)
            {
                e.CanExecute = vm.PictureBook.HasPageNumbers;
            }
            else if (vm.IsEPUBBook)
            {
                e.CanExecute = vm.EPUBBook.HasPageNumbers;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Posts the go-to-page dialog to the dispatcher. Only an accepted dialog with a non-blank
        /// value navigates, after trimming it, so " 12 " becomes "12".
        /// </summary>
        private void GoToPageExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() => {
                    var vm = IoC.Get<GoToPageViewModel>();
                    if ((IoC.Get<IWindowManager>().ShowDialog(vm) == true) && !string.IsNullOrWhiteSpace(vm.PageValue))
                        GoToPage(vm.PageValue.Trim());
                }));
        }

        /// <summary>
        /// Books that use zoom ask the zoom capability; the others ask whether the text can grow.
        /// With no view model it stays disabled.
        /// </summary>
        private void CanZoomInExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            e.CanExecute = false;
            if (vm != null)
            {
                if (vm.UsesZoom)
                    e.CanExecute = (fZoomView != null) && (fZoomView.CanZoomIn);
                else
                    e.CanExecute = (fResizeText != null) && (fResizeText.CanIncreaseTextSize());
            }
        }

        /// <summary>
        /// If UsesZoom is set but no zoom capability exists, this falls through to text resizing
        /// when that is available.
        /// </summary>
        private void ZoomInExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (vm.UsesZoom && fZoomView != null)
            {
                fZoomView.ZoomIn();
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
            else if (fResizeText != null)
            {
                fResizeText.IncreaseTextSize();
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Mirror of CanZoomInExecute for shrinking.
        /// </summary>
        private void CanZoomOutExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            e.CanExecute = false;
            if (vm != null)
            {
                if (vm.UsesZoom)
                    e.CanExecute = (fZoomView != null) && (fZoomView.CanZoomOut);
                else
                    e.CanExecute = (fResizeText != null) && (fResizeText.CanDecreaseTextSize());
            }
        }

        /// <summary>
        /// Mirror of ZoomInExecute, with the same fall-through to text resizing.
        /// </summary>
        private void ZoomOutExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (vm.UsesZoom && fZoomView != null)
            {
                fZoomView.ZoomOut();
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
            else if (fResizeText != null)
            {
                fResizeText.DecreaseTextSize();
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Fit-to-view exists only for zooming books; text-resizing books leave the command
        /// unhandled.
        /// </summary>
        private void ZoomToFitExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            if (vm.UsesZoom && (fZoomView != null))
            {
                fZoomView.ZoomToFit();
                e.Handled = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }
		
		#endregion Event Handlers

        #region Properties

        /// <summary>
        /// Fast mode counts as on only when the capability allows it and reports it active; with no
        /// capability it is always false.
        /// </summary>
        public bool IsFastHighlightMode()
        {
            bool inFastMode = false;
            if (fFastHighlight != null)
            {
                inFastMode = fFastHighlight.IsFastHighlightAllowed() && fFastHighlight.IsFastHighlightActive();
            }
            return inFastMode;
        }

        /// <summary>
        /// Does nothing when the current viewer has no fast-highlight capability.
        /// </summary>
        public void SetFastHighlightMode(bool value)
        {
            if (fFastHighlight != null)
                fFastHighlight.SetFastHighlightMode(value);
        }

        #endregion Properties

        #region Public Methods

        public void GoToLink(WVSTILink inLink, bool initialLocation)
        {

            // Link navigation is refused, with a warning naming the link's EncodedURL, until the
            // first Loaded event has cleared fLoading.
            var vm = DataContext as BookViewModel;
            if (fLoading || (vm == null))
            {
                fLog.Warn("BookContentView not ready to handle link: {0}", inLink.EncodedURL);
                return;
            }

            try
            {
                if (fBookViewer != null)
                {
                    // Converts the link into a location for the current book; conversion or
                    // navigation errors are shown to the user in a message dialog.
                    BookLocation location = BookLocation.FromLink(fBook, inLink);
                    fBookViewer.GoToBookLocation(location);
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
                var message = IoC.Get<MessageViewModel>();
                message.DisplayName = Properties.Resources.OpenURLErrorTitle;
                message.Description = ex.Message;
                IoC.Get<IWindowManager>().ShowDialog(message);
            }
        }

        /// <summary>
        /// Jumps to a book element by id; failures are only logged.
        /// </summary>
        public void GoToElement(int inElementId)
        {
            if (!(DataContext is BookViewModel))
                return;

            try
            {
                if (fBookViewer != null)
                {
                    fBookViewer.GoToBookLocation(BookLocation.FromElementID(fBook, inElementId));
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Switches the side pane to the notes list before navigating, so the annotation's note is
        /// visible next to the text.
        /// </summary>
        public void GoToAnnotation(WAnnotation annotation)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            try
            {
                vm.SelectedDataViewModel = vm.NotesListViewModel;
                if (fBookViewer != null)
                    fBookViewer.GoToBookLocation(BookLocation.FromAnnotation(fBook, annotation));
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Resolves a page label through BookLocation.FromPage. A valid location navigates
        /// directly. An unknown label, such as "xyz", shows a warning naming it and then resets the
        /// page box to the label of the viewer's current location.
        /// </summary>
        public void GoToPage(string val)
        {
            if (!(DataContext is BookViewModel) || (string.IsNullOrEmpty(val)))
                return;

            try
            {
                if (fBookViewer != null)
                {
                    BookLocation location = BookLocation.FromPage(fBook, val);
                    if ((location != null) && location.IsValid())
                    {
                        fBookViewer.GoToBookLocation(location);
                    }
                    else
                    {
                        // The warning is posted to the dispatcher so it does not open inside the
                        // key or focus event that called GoToPage.
                        Application.Current.Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Normal,
                            new Action(() => {
                                var message = IoC.Get<MessageViewModel>();
                                message.DisplayName = Properties.Resources.Error;
                                message.Description = string.Format(Properties.Resources.UnknownPageLabel, val);
                                message.Instruction = string.Empty;
                                message.AcceptText = Properties.Resources.OK;
                                message.CancelText = string.Empty;
                                message.Image = fImageResource.WarningImage;
                                message.ImageAltText = Properties.Resources.WarningIcon;
                                IoC.Get<IWindowManager>().ShowDialog(message);
            
                                // reset
                                fCurrentPageBox.Text = GetPageLabel(fBookViewer.GetCurrentBookLocation());
                            }));
                    }
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Sends the viewer to the book's home location; errors are logged.
        /// </summary>
        public void BookHome()
        {
            if (!(DataContext is BookViewModel))
                return;

            try
            {
                if (fBookViewer != null)
                    fBookViewer.GoToBookHome();
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        /// <summary>
        /// Unlike its neighbours, this does not check the DataContext; it needs only a viewer.
        /// </summary>
        public void GoToBookmark(WUserBookmark bm)
        {
            if (fBookViewer != null)
                fBookViewer.GoToBookmark(bm);
        }

        /// <summary>
        /// Figures carry their own location, which is handed straight to the viewer.
        /// </summary>
        public void ShowFigure(IFigure fig)
        {
            if (!(DataContext is BookViewModel))
                return;

            try
            {
                if (fBookViewer != null)
                    fBookViewer.GoToBookLocation(fig.Location);
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the viewer once for the current view model. Picture books get a PDFBookViewer
        /// that also serves as the zoom, fast-highlight and speech capabilities. EPUB books get a
        /// browser control hosted in fBookBorder, and the EPUB view model serves as viewer and
        /// every capability. Both paths then hook the same view-model lists.
        /// </summary>
        private void InitBookView()
        {
            var vm = DataContext as BookViewModel;
            if ((vm == null) || (fBookViewer != null)) // don't re-init
                return;

            vm.Closing += OnBookViewModelClosing;

            // The recorder is keyed by the book's ISBN; both location handlers feed it.
            fPageViewRecorder = new WBookPageViewRecorder(vm.ISBN);
            if (vm.IsPictureBook)
            {
                fCoverView.SimpleLayout = WCoverViewLayout.Create(vm.PictureBook);

                fBook = vm.PictureBook;
                var viewer = new PDFBookViewer(fLog, fEventAggregator, fImageResource, IoC.Get<WAssetManager>(), vm.PictureBook, vm.TableOfContentsViewModel);
                fBookViewer = viewer;
                fZoomView = viewer;
                fFastHighlight = viewer;
                fTextToSpeech = viewer;

                // Places the viewer's content element and its extra children in fBookBorder before
                // the viewer's events are hooked.
                UpdateVisualChildren();
                if (fBookViewer != null)
                {
                    fBookViewer.VisualChildrenChanged += OnVisualChildrenChanged;
                    fBookViewer.Loaded += OnBookViewerLoaded;
                    fBookViewer.SearchBook += OnSearchBook;
                    fBookViewer.ViewerLocationChanged += OnPictureBookLocationChanged;
                    fBookViewer.ViewModeChanged += OnViewModeChanged;
                    fBookViewer.ToolTipChanged += OnBookToolTipChanged;
                    fBookViewer.CopyDRMStateChanged += OnBookCopyDRMChanged;
                    // Gives keyboard focus to the page content so navigation keys work right away.
                    fBookViewer.ContentElement.Focus();
                }
                vm.ViewChanged += OnViewChanged;
            }

            else if (vm.IsEPUBBook)
            {
                // When no cover layout can be built, the cover view and its toggle button are
                // hidden.
                WSimpleDashLayout pagePicLayout = WCoverViewLayout.Create(vm.EPUBBook);
                if (pagePicLayout != null)
                {
                    fCoverView.SimpleLayout = pagePicLayout;
                }
                else
                {
                    fCoverView.Visibility = Visibility.Collapsed;
                    fToggleCoverButton.Visibility = Visibility.Collapsed;
                }

                // IEWebBrowser.IsSelectedBrowser chooses which browser control hosts the EPUB
                // content. In both cases the control is wrapped and assigned to the EPUB view
                // model.
                if (IEWebBrowser.IsSelectedBrowser)
                {
                    var webbrowser = new WebBrowser();
                    fBookBorder.Children.Clear();
                    fBookBorder.Children.Add(webbrowser);
                    webbrowser.Focus();
                    vm.EPUBViewModel.Browser = new IEWebBrowser(webbrowser, fLog, fImageResource);
                }
                else
                {
                    // The Awesomium core is initialised before its WebControl is created.
                    AweWebBrowser.InitializeCore();
                    var awebcontrol = new Awesomium.Windows.Controls.WebControl();
                    fBookBorder.Children.Clear();
                    fBookBorder.Children.Add(awebcontrol);
                    awebcontrol.Focus();
                    vm.EPUBViewModel.Browser = new AweWebBrowser(awebcontrol, fLog, fEventAggregator, fPrefs, fImageResource);
                }

                fBook = vm.EPUBBook;
                fBookViewer = vm.EPUBViewModel;
                fTextToSpeech = vm.EPUBViewModel;
                fResizeText = vm.EPUBViewModel;
                fZoomView = vm.EPUBViewModel;
                fOutlineControl = vm.EPUBViewModel;
                fFastHighlight = vm.EPUBViewModel;

                // UpdateVisualChildren clears fBookBorder again and refills it from
                // fBookViewer.ContentElement and Children.
                UpdateVisualChildren();
                if (fBookViewer != null)
                {
                    fBookViewer.VisualChildrenChanged += OnVisualChildrenChanged;
                    fBookViewer.Loaded += OnBookViewerLoaded;
                    fBookViewer.SearchBook += OnSearchBook;
                    fBookViewer.ViewerLocationChanged += OnEPUBBookLocationChanged;
                    fBookViewer.ActivateLink += OnActivateLink;
                    fBookViewer.ViewModeChanged += OnViewModeChanged;
                    fBookViewer.ToolTipChanged += OnBookToolTipChanged;
                    fBookViewer.CopyDRMStateChanged += OnBookCopyDRMChanged;
                }
                vm.ViewChanged += OnViewChanged;
            }

            // Resizing the host keeps the viewer's size and layout in step.
            fBookBorder.SizeChanged += OnSizeChanged;

            // Section-navigation updates from the viewer go straight to the view model.
            if (fBookViewer != null)
                fBookViewer.UpdateSectionNavigation += vm.OnUpdateSectionNavigation;

            vm.TableOfContentsViewModel.TableOfContentsLocationChanged += OnTableOfContentsCurrentLocationChanged;
            vm.TableOfContentsViewModel.SectionLocationChanged += OnTableOfContentsSectionLocationChanged;
            vm.FigureListViewModel.PropertyChanged += OnFigurePropertyChanged;
            vm.BookmarkListViewModel.PropertyChanged += OnBookmarkPropertyChanged;
            vm.TermsListViewModel.ShowTerm += OnShowTerm;
            vm.NotesListViewModel.PropertyChanged += OnNotesPropertyChanged;
            // The view model receives the same speech and zoom capabilities that this view uses.
            vm.SetTextToSpeech(fTextToSpeech);
            vm.SetZoomController(fZoomView);
        }
        
        /// <summary>
        /// Detaches the viewer events that InitBookView added, plus this view's own
        /// DataContextChanged and Loaded handlers. The location handler removed depends on the book
        /// type, because each format subscribed a different one.
        /// </summary>
        private void ClearEventHandlers(BookViewModel vm)
        {
            if (vm == null)
                return;

            if (fBookViewer != null)
            {
                fBookViewer.VisualChildrenChanged -= OnVisualChildrenChanged;
                fBookViewer.Loaded -= OnBookViewerLoaded;
                fBookViewer.SearchBook -= OnSearchBook;
                fBookViewer.ActivateLink -= OnActivateLink;
                fBookViewer.ViewModeChanged -= OnViewModeChanged;
                fBookViewer.ToolTipChanged -= OnBookToolTipChanged;
                fBookViewer.CopyDRMStateChanged -= OnBookCopyDRMChanged;
                fBookViewer.UpdateSectionNavigation -= vm.OnUpdateSectionNavigation;

                if (fBook.IsPictureBook)
                    fBookViewer.ViewerLocationChanged -= OnPictureBookLocationChanged;
                else if (fBook.IsEpubBook)
                    fBookViewer.ViewerLocationChanged -= OnEPUBBookLocationChanged;
            }

            fBookBorder.SizeChanged -= OnSizeChanged;
            DataContextChanged -= OnDataContextChanged;
            Loaded -= OnBookContentViewLoaded;
        }

        /// <summary>
        /// Returns the page label for a location, using the PDF location for picture books and the
        /// CFI for EPUB books. Blank, missing or unknown-format labels become an empty string.
        /// </summary>
        private string GetPageLabel(BookLocation inLocation)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return string.Empty;

            string ret = string.Empty;
            if (vm.IsPictureBook)
            {
                ret = vm.PictureBook.GetPageLabel(inLocation.PDFLocation);
            }
            else if (vm.IsEPUBBook)
            {
                ret = vm.EPUBBook.GetPageLabelForCFI(inLocation.CFI);
            }
            if (string.IsNullOrWhiteSpace(ret))
                ret = string.Empty;
            return ret;
        }

        /// <summary>
        /// The viewer changed its set of visuals, so fBookBorder is refilled.
        /// </summary>
        private void OnVisualChildrenChanged(object sender, RoutedEventArgs e)
        {
            UpdateVisualChildren();
        }

        /// <summary>
        /// Passes the host's new size to the viewer, then redraws it.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (fBookViewer != null)
            {
                fBookViewer.SetViewerSize(e.NewSize.Width, e.NewSize.Height);
                fBookViewer.Invalidate();
            }
        }

        /// <summary>
        /// On the viewer's first load, pushes the outline settings into the outline control and
        /// mirrors the viewer's starting mode into the view model. fHostLoading makes sure this
        /// happens only once.
        /// </summary>
        private void OnBookViewerLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if ((vm == null) || (!fHostLoading) || (fBookViewer == null))
                return;

            fHostLoading = false;

            if (fOutlineControl != null)
            {
                fOutlineControl.ShowOutline = vm.TableOfContentsViewModel.ShowOutline;
                fOutlineControl.ShowPageNumbers = vm.TableOfContentsViewModel.ShowPageNumbers;
            }

            //Update VM based on current Viewer State.

            if (fBookViewer != null)
            {
                // Each flag compares against the same mode, so at most one view flag ends up true.
                vm.IsBrowserView = fBookViewer.ViewerMode == ViewerModeType.BrowserMode;
                vm.IsColumnView = fBookViewer.ViewerMode == ViewerModeType.ColumnMode;
                vm.IsReadingView = fBookViewer.ViewerMode == ViewerModeType.ReadingMode;
                vm.IsContinuousView = fBookViewer.ViewerMode == ViewerModeType.ContinuousMode;
                vm.IsSinglePageView = fBookViewer.ViewerMode == ViewerModeType.SinglePageMode;
                vm.IsFacingPagesView = fBookViewer.ViewerMode == ViewerModeType.FacingPageMode;
            }
        }

        /// <summary>
        /// Runs whenever the viewer changes its mode itself, and keeps the view model's flags
        /// matching it.
        /// </summary>
        private void OnViewModeChanged(object sender, EventArgs e)
        {
            var vm = DataContext as BookViewModel;
            if ((vm != null) && (fBookViewer != null))
            {
                vm.IsBrowserView = fBookViewer.ViewerMode == ViewerModeType.BrowserMode;
                vm.IsColumnView = fBookViewer.ViewerMode == ViewerModeType.ColumnMode;
                vm.IsReadingView = fBookViewer.ViewerMode == ViewerModeType.ReadingMode;
                vm.IsContinuousView = fBookViewer.ViewerMode == ViewerModeType.ContinuousMode;
                vm.IsSinglePageView = fBookViewer.ViewerMode == ViewerModeType.SinglePageMode;
                vm.IsFacingPagesView = fBookViewer.ViewerMode == ViewerModeType.FacingPageMode;
            }
        }

        /// <summary>
        /// Sets the viewer size from the host's current actual size, then hooks SizeChanged so
        /// later resizes follow.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            if (fBookViewer != null)
            {
                fBookViewer.SetViewerSize(fBookBorder.ActualWidth, fBookBorder.ActualHeight);
            }
            fBookBorder.SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// A null tooltip clears the shown text.
        /// </summary>
        private void OnBookToolTipChanged(object sender, WToolTip tt)
        {          
            fToolTipMgr.Text = (tt == null) ? string.Empty : tt.GetText();  
        }
        
        /// <summary>
        /// Detaches the view-model-side handlers when the book view model closes. Each list is
        /// checked for null first, and the persistence and property listeners are removed last.
        /// </summary>
        private void OnBookViewModelClosing(object sender, RoutedEventArgs args)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            vm.ViewChanged -= OnViewChanged;
            if (vm.IsEPUBBook && (vm.EPUBViewModel != null))
            {
                vm.EPUBViewModel.SearchBook -= OnSearchBook;
                vm.EPUBViewModel.ViewerLocationChanged -= OnEPUBBookLocationChanged;
            }

            if (vm.TableOfContentsViewModel != null)
            {
                vm.TableOfContentsViewModel.TableOfContentsLocationChanged -= OnTableOfContentsCurrentLocationChanged;
                vm.TableOfContentsViewModel.SectionLocationChanged -= OnTableOfContentsSectionLocationChanged;
            }

            if (vm.FigureListViewModel != null)
            {
                vm.FigureListViewModel.PropertyChanged -= OnFigurePropertyChanged;
            }
            if (vm.BookmarkListViewModel != null)
            {
                vm.BookmarkListViewModel.PropertyChanged -= OnBookmarkPropertyChanged;
            }
            if (vm.TermsListViewModel != null)
            {
                vm.TermsListViewModel.ShowTerm -= OnShowTerm;
            }
            if (vm.NotesListViewModel != null)
            {
                vm.NotesListViewModel.PropertyChanged -= OnNotesPropertyChanged;
            }
            vm.PersistState.LoadStateEvent -= OnRestoreState;
            vm.PersistState.SaveStateEvent -= OnSaveState;
            vm.PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// Copies the viewer's copy-limit state into the DRM notification view model.
        /// </summary>
        private void OnBookCopyDRMChanged(bool inExceeded)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            vm.DRMNotifyViewModel.CopyDRMExceeded = inExceeded;
        }

        /// <summary>
        /// A search request for this same book only updates the search box text. Links with the
        /// "vbk" protocol open the terms quick lookup. Any other URL has its "{0}" placeholder
        /// replaced with the escaped Smart terms, so a template ending in q={0} with terms a b
        /// becomes q=a%20b.
        /// </summary>
        private void OnSearchBook(object sender, SearchBookEventArgs sbea)
        {
            var currentVm = DataContext as BookViewModel;
            // book context
            if ((currentVm != null) && (currentVm.Url.Equals(sbea.Url)))
            {
                fSearch.Text = sbea.Terms.Content; // update box
                return;
            }
            
            // The parsed link is disposed when the using block ends.
            using (WVSTILink link = new WVSTILink(sbea.Url))
            {
                //Jumps to QuickLookup when VBK Link.
                if (link.Protocol == "vbk")
                    fEventAggregator.Publish(new ShowViewEvent(ViewKind.TermsQuickLookup, sbea.Url, sbea.Terms));          
                // Launches Search Results browser when non-VBK link
                else
                {
                    string url = sbea.Url.Replace(@"{0}", Uri.EscapeDataString(sbea.Terms.Smart));
                    fEventAggregator.Publish(new ActivateLinkEvent(url));
                }
            }
        }
        #endregion Event Handlers

        #region Navigation and Jump Set

        /// <summary>
        /// Steps back and remembers it, so that Jump then offers the forward step.
        /// </summary>
        private void NavBack()
        {
            if (fBookViewer != null)
            {
                fBookViewer.NavBackward();
                fJumpForward = true;
            }
        }

        /// <summary>
        /// False without a viewer or when the viewer has no back history.
        /// </summary>
        private bool CanNavBack()
        {
            return ((fBookViewer != null) && fBookViewer.CanNavBackward());
        }

        /// <summary>
        /// Steps forward in the viewer's history without changing fJumpForward.
        /// </summary>
        private void NavForward()
        {
            if (fBookViewer != null)
            {
                fBookViewer.NavForward();
            }
        }

        private bool CanNavForward()
        {
            return ((fBookViewer != null) && fBookViewer.CanNavForward());
        }

        /// <summary>
        /// Jump prefers the forward step after a back step, otherwise it goes back. Repeated jumps
        /// can therefore move between two places.
        /// </summary>
        private void Jump()
        {
            if (fJumpForward && CanNavForward())
            {
                NavForward();
            }
            else if (CanNavBack())
            {
                NavBack();
            }
        }

        /// <summary>
        /// Mirrors Jump's choice: true if either the forward or the back step is possible.
        /// </summary>
        private bool CanJump()
        {
            return (fJumpForward && CanNavForward()) || CanNavBack();
        }

        #endregion // Navigation

        #region PersistState
        /// <summary>
        /// Writes the pane layout and outline settings into the view model's PersistState under
        /// fixed keys, then lets the viewer save its own state. The tooltip is hidden at the end.
        /// </summary>
        private void OnSaveState(object sender, EventArgs ea)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            PersistState ps = vm.PersistState;
            ps.SetValue("ShowNav", vm.ShowNavigation);
            ps.SetValue("ShowToolbar", vm.ShowToolbar);

            // A collapsed pane has width 0, so the remembered width is saved instead. For example,
            // a hidden pane with fCurrentValue 280 stores 280, which keeps the value restorable.
            int navWidth = (int)fNavColumn.Width.Value;
            if (navWidth <= 0)
                navWidth = (int)fCurrentValue.Value;

            ps.SetValue("Split1", navWidth);
            ps.SetValue("ShowPageNumbers", vm.TableOfContentsViewModel.ShowPageNumbers);
            ps.SetValue("ShowOutline", vm.TableOfContentsViewModel.ShowOutline);

            if (fBookViewer != null)
                fBookViewer.SaveState(fPrefs, ps);

            fToolTipMgr.Hide();
        }

        /// <summary>
        /// Reads back what OnSaveState wrote. "Split1" defaults to 300 pixels and the toolbar and
        /// navigation default to shown. The outline flags fall back to their current values, and
        /// the viewer then restores its own state.
        /// </summary>
        private void OnRestoreState(object sender, EventArgs ea)
        {
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            PersistState ps = vm.PersistState;
            fCurrentValue = new GridLength(ps.GetIntValue("Split1", 300));
            // The saved width is applied to the column only when navigation is currently shown;
            // otherwise it waits in fCurrentValue for CheckShowNavigation.
            if (vm.ShowNavigation)
                fNavColumn.Width = fCurrentValue;

            bool inNav = ps.GetBooleanValue("ShowNav", true);
            // Toggling, rather than assigning, raises the change that makes CheckShowNavigation
            // collapse or expand the column.
            if (inNav != vm.ShowNavigation)
                vm.ToggleNavigation();

            vm.ShowToolbar = ps.GetBooleanValue("ShowToolbar", true);

            vm.TableOfContentsViewModel.ShowPageNumbers = ps.GetBooleanValue("ShowPageNumbers", vm.TableOfContentsViewModel.ShowPageNumbers);
            vm.TableOfContentsViewModel.ShowOutline = ps.GetBooleanValue("ShowOutline", vm.TableOfContentsViewModel.ShowOutline);

            if (fBookViewer != null)
            {
                if (fOutlineControl != null)
                {
                    fOutlineControl.ShowOutline = vm.TableOfContentsViewModel.ShowOutline;
                    fOutlineControl.ShowPageNumbers = vm.TableOfContentsViewModel.ShowPageNumbers;
                }
                fBookViewer.RestoreState(fPrefs, ps);
            }
        }
        #endregion // PersistState

        /// <summary>
        /// Chooses the first location. A deep link with any location field set wins. Otherwise the
        /// viewer reopens its saved bookmark. If no bookmark is loaded, the first table-of-contents
        /// root item is selected. With no viewer loadedBookmark stays true, so that fallback is
        /// skipped.
        /// </summary>
        private void GoToInitialLocation()
        {
            bool loadedBookmark = true;
            var vm = DataContext as BookViewModel;
            if (vm == null)
                return;

            // Use deep linked initial location for non-default values
            if (!IsDefaultLocation(vm.InitialLink))
            {
                GoToLink(vm.InitialLink, true);
                return;
            }

            // Set initial location 
            if (fBookViewer != null)
                loadedBookmark = fBookViewer.GoToBookmark();

            // Default to cover view of TOC
            if (!loadedBookmark && (vm.TableOfContentsViewModel.RootItems != null) && (vm.TableOfContentsViewModel.RootItems.Count > 0))
            {
                vm.TableOfContentsViewModel.CurrentItem = vm.TableOfContentsViewModel.RootItems[0];
                vm.TableOfContentsViewModel.CurrentItem.IsSelected = true;
            }
        }

        /// <summary>
        /// True when the link is null or has no location part set: ElementID is -1, PageID is
        /// negative, Annotation is null and Page, ID, Outline and CFI are all empty. A link
        /// carrying only a CFI, for example, returns false.
        /// </summary>
        private static bool IsDefaultLocation(WVSTILink link)
        {
            if (link == null)
                return true;
            if (link.ElementID != -1)
                return false;
            if (!string.IsNullOrEmpty(link.Page))
                return false;
            if (link.PageID >= 0)
                return false;
            if (link.Annotation != null)
                return false;
            if (!string.IsNullOrEmpty(link.ID))
                return false;
            if (!string.IsNullOrEmpty(link.Outline))
                return false;
            if (!string.IsNullOrEmpty(link.CFI))
                return false;
            return true;
        }

        /// <summary>
        /// Exposes this view to UI automation through its own automation peer type.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new BookContentViewAutomationPeer(this);
        }

        #region Event Aggregator Handlers

        // If the link is for the same book, go to it.
        public void Handle(BookNavigateEvent message)
        {
            // Acts only on links whose BaseURL matches this book's Url. It navigates only when the
            // link resolves to a valid location, but still takes on the message's search terms.
            var vm = DataContext as BookViewModel;
            if ((vm == null) || (!message.Link.BaseURL.Equals(vm.Url)))
                return;

            if (BookLocation.FromLink(fBook, message.Link).IsValid())
                GoToLink(message.Link, false);
            vm.SearchTerms = message.Terms;
        }

        /// <summary>
        /// Network state feeds PrintCanExecute, so all command states are re-queried.
        /// </summary>
        public void Handle(NetworkAvailabilityEvent message)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        /// <summary>
        /// Rebuilds fBookBorder's contents with the viewer's content element first and its extra
        /// children after. Later children of a WPF panel draw above earlier ones at equal ZIndex,
        /// so the extras overlay the page.
        /// </summary>
        private void UpdateVisualChildren()
        {
            fBookBorder.Children.Clear();
            if (fBookViewer != null)
            {
                fBookBorder.Children.Add(fBookViewer.ContentElement);
                foreach (var child in fBookViewer.Children)
                {
                    fBookBorder.Children.Add(child);
                }
            }
        }

        /// <summary>
        /// A color change only needs a redraw of the current viewer.
        /// </summary>
        public void Handle(BookColorChangedEvent message)
        {
            if (fBookViewer != null)
                fBookViewer.Invalidate();
        }
    }
}
