/*
 * Presents one open book, either a picture book or an EPUB book, as a Caliburn.Micro screen with
 * its side panels, view modes, search and reading aids. A book is assigned once through the
 * PictureBook or EPUBBook setter; that setter calls OnBookSet, which builds the child view models
 * for bookmarks, contents, notes, terms and figures and collects them into BookData.
 * Text-to-speech and zoom controllers are attached later through SetTextToSpeech and
 * SetZoomController, and a half-second timer polls the speech pause state. Highlight statistics
 * and screen-reader status arrive through the event aggregator. On close, FreeResources detaches
 * every handler, frees the child models and reports the accumulated note and highlight counts.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Commands;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
	{
	/// <summary>
	/// The constructor subscribes this instance to the event aggregator, so the two Handle methods
	/// below receive every HighlightStatsEvent and ScreenReaderStatusEvent that is published.
	/// </summary>
	public class BookViewModel : Screen,
		IHandle<HighlightStatsEvent>,
		IHandle<ScreenReaderStatusEvent>
		{
		#region Fields

		private readonly ILogEx fLog;                                                   // Log instance
		private readonly IBrand fBrand;                                                 // the current brand
		private readonly IEventAggregator fEventAggregator;
		private readonly ImageResource fImageResource;                                  // Shared Images
		private readonly WAssetManager fAssetManager;                                   // Asset Manager
		private readonly WRecentSearches fRecentSearches;                               // Recent Searches
		private readonly WViewerPrefs fPrefs;
		private bool fIsAutomationEnabled;                                              // Is screen reader is enabled
		/// <summary>
		/// Running sum of NotesDelta from HighlightStatsEvent messages for this book's ISBN;
		/// reported once in FreeResources.
		/// </summary>
		private int fNoteStatsDelta;                                                    // accumulated change in num notes
		/// <summary>
		/// Running sum of HighlightDelta from the same messages; for example, deltas of +2 and then
		/// -1 leave 1 to report on close.
		/// </summary>
		private int fHighlightStatsDelta;                                               // accumulated change in num highlights
		/// <summary>
		/// Attached once by SetTextToSpeech and cleared by FreeResources; while it is null, the
		/// next tick of fPauseTimer stops the timer for good.
		/// </summary>
		private ITextToSpeech fTextToSpeech;									        // text to speech
		private IZoom fZoom;                                                            // zoom
		private DispatcherTimer fPauseTimer;                                            // Pause check for Text to speech
		/// <summary>
		/// Last pause state seen by OnCheckTTS; starts false, so the first tick only notifies if
		/// speech is already paused.
		/// </summary>
		private bool fSpeechPaused;                                                     // Last Pause State
		/// <summary>
		/// Created lazily by the PersistState property using the StateKey in effect at that moment.
		/// </summary>
		private PersistState fPersistState;                                             // For save and restore state
		private List<string> fRegions;                                                  // Book Regions

		// Book
		private WVBKPictureBook fPictureBook;                                           // Picture Book
		private WEPUBBook fEPUBBook;                                                    // EPUB Book

		// BookViewModel
		private EPUBBrowserViewModel fEPUBViewModel;                                    // EPUB View Model
		/// <summary>
		/// Set to true by either book setter and recomputed in OnPageLoaded.
		/// </summary>
		private bool fUsesZoom;                                                         // book uses zoom
		/// <summary>
		/// Picture books set this directly; for EPUB books it is decided in OnPageLoaded from the
		/// browser view model.
		/// </summary>
		private bool fIsFixedLayout;                                                    // book has fixed layout
		private bool fShowNavigation;                                                   // Show Navigation Panel
		private string fNavigationText;                                                 // "Hide navigation/Show navigation
		private bool fShowOutline;                                                      // Show part/chap/sect page outline
		private bool fShowPageNumbers;                                                  // Show small page boxes
		private bool fShowToolbar;                                                      // Show Toolbar
		private WSearchTerms fTerms;                                                    // Search Terms
		/// <summary>
		/// Built once in OnBookSet and cleared in FreeResources; stays null until a book is
		/// assigned.
		/// </summary>
		private ObservableCollection<BookDataViewModel> fBookData;                      // Table of Contents/Notes/Terms/Figures
		private HighlighterListViewModel fHighlightersViewModel;                        // Highlighters
		private DRMNotifyViewModel fDRMNotifyViewModel;                                 // DRM notify
		/// <summary>
		/// OnBookSet writes this field directly, so the first selection raises no change
		/// notification.
		/// </summary>
		private BookDataViewModel fSelectedDataViewModel;                               // Selected Table Of Contents/Notes/Terms/Figures
		private TableOfContentsViewModel fTableOfContentsViewModel;                     // Table of Contents
		private NotesListViewModel fNotesListViewModel;                                 // Table of notes
		private TermsListViewModel fTermsListViewModel;                                 // list of defined terms
		private FigureListViewModel fFigureListViewModel;								// list of figures
		private BookmarkListViewModel fBookmarkListViewModel;                           // Bookmarks
		private bool fIsCoverViewDisplayed;                                             // Show cover view
		private bool fIsBrowserView;                                                    // Is Browser View                      [not implemented]
		private bool fIsColumnView;                                                     // Is Column View                       [not implemented]
		private bool fIsReadingView;                                                    // Is Reading View                      [not implemented]
		private bool fIsContinuousView;                                                 // Is Continuous View
		private bool fIsFacingPagesView;                                                // Is Facing Pages View
		private bool fIsSinglePageView;                                                 // Is One page
		private ReadOnlyCollection<MenuItemViewModel> fContextItems;					// related items
		private ICommand fClearSearchHistoryCommand;

		#endregion Fields

		#region Constructor(s)

		/// <summary>
		/// All dependencies are injected; the book itself is supplied afterwards through
		/// PictureBook or EPUBBook.
		/// </summary>
		public BookViewModel(
			ILogEx                                      log,
			IBrand                                      brand,
            IEventAggregator                            eventAggregator,
			ImageResource                               imageResource,
			WAssetManager                               assetManager,
			WRecentSearches                             recentSearches,
			WViewerPrefs prefs
			)
			{
			fLog                                        = log;
            fEventAggregator = eventAggregator;
			fBrand                                      = brand;
			fImageResource                              = imageResource;
			fAssetManager                               = assetManager;
			fRecentSearches                             = recentSearches;
			fPrefs                                      = prefs;
            // Because the field starts false, this assignment runs the setter's change branch,
            // which also fills NavigationText through OnShowNavigationChanged.
            ShowNavigation = true;
            ShowToolbar = true;
			InitialLink = null;
			fNoteStatsDelta = 0;
			fHighlightStatsDelta = 0;
			// This setter has no equality check, so assigning false still raises the cover label
			// notifications.
			IsCoverViewDisplayed = false;

			// Subscribing comes before the request on the next lines, so any
			// ScreenReaderStatusEvent published in response can reach Handle.
			fEventAggregator.Subscribe(this);

			SearchSuggestions = new ObservableCollection<string>();

			// When the view attaches, its state is handed to PersistState; see
			// BookViewModelViewAttached.
			ViewAttached += BookViewModelViewAttached;

			IsAutomationEnabled = false;
			fEventAggregator.Publish(new ScreenReaderStatusRequestEvent());

			// The timer starts at once. If SetTextToSpeech has not supplied a controller by the
			// first tick, about 500 ms later, OnCheckTTS stops and detaches the timer, so pause
			// polling runs only when the controller is attached before then.
			fPauseTimer = new DispatcherTimer(DispatcherPriority.Normal);
			fPauseTimer.Tick += OnCheckTTS;
			fPauseTimer.Interval = TimeSpan.FromMilliseconds(500);
			fPauseTimer.Start();
			}

		#endregion Constructor(s)

		#region Events

		/// <summary>
		/// Raised by ContinuousView, SinglePageView and FacingPagesView after the view flags have
		/// been updated.
		/// </summary>
		public event EventHandler<EventArgs> ViewChanged;
		/// <summary>
		/// Raised from OnDeactivate when the screen is closing, before FreeResources runs.
		/// </summary>
		public event RoutedEventHandler Closing;

		#endregion Events

		#region Public Properties

		public WVSTILink InitialLink { get; set; }
		/// <summary>
		/// Written only by OnUpdateSectionNavigation, which also raises its change notification.
		/// </summary>
		public string PreviousSectionText { get; private set; }
		public string NextSectionText { get; private set; }
		/// <summary>
		/// The key is read only when this object is first created. If the view attaches before a
		/// book is assigned, StateKey falls back to the book-less Url, which is String.Empty.
		/// </summary>
		public PersistState PersistState { get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, StateKey)); } }

		/// <summary>
		/// Created on first read and reused afterwards.
		/// </summary>
		public List<string> Regions
			{
			// use navigation and main regions for shortcut keys
			get { return fRegions ?? (fRegions = new List<string>() { "Navigation", "Main" }); }
			}

		/// <summary>
		/// No equality check; each assignment also refreshes the two view-mode flags that depend on
		/// it.
		/// </summary>
		public bool IsAutomationEnabled								// Is screen reader enabled
			{
			get { return fIsAutomationEnabled; }
			private set
				{
				fIsAutomationEnabled = value;
				NotifyOfPropertyChange(() => IsAutomationEnabled);
				NotifyOfPropertyChange(() => IsContinuousViewEnabled);
				NotifyOfPropertyChange(() => IsFacingPagesViewEnabled);
				}
			}

		/// <summary>
		/// If both book fields were ever set, the picture book takes precedence here, as it does in
		/// ISBN, Title and Url.
		/// </summary>
		public IBook Book
			{
			get
				{
				IBook result = null;
				if (IsPictureBook)
					{
					result = PictureBook;
					}
				else if (IsEPUBBook)
					{
					result = EPUBBook;
					}

				return result;
				}
			}

		/// <summary>
		/// Write-once: after the first assignment, later values, null included, are ignored.
		/// </summary>
		public WVBKPictureBook PictureBook											
			{
			get { return fPictureBook; }
			set
				{
				// The first value must be non-null, since its BookRefReleasing event is subscribed
				// right away.
				if (fPictureBook != null) { return; }	// nothing to do
				fPictureBook = value;
				fPictureBook.BookRefReleasing += OnBookRefReleasing;
                UsesZoom = true;
				IsFixedLayout = true;
				// Title is read after the field is set, so the display name includes the book
				// title and the brand name.
				DisplayName = Title;
				OnBookSet();
				}
			}

		/// <summary>
		/// Also write-once. Unlike PictureBook, it leaves IsFixedLayout alone; OnPageLoaded decides
		/// that once the EPUB page has loaded.
		/// </summary>
		public WEPUBBook EPUBBook
			{
			get { return fEPUBBook; }
			set
				{
				if (fEPUBBook != null) { return; }	// nothing to do
				fEPUBBook = value;
				fEPUBBook.BookRefReleasing += OnBookRefReleasing;
				UsesZoom = true;
				DisplayName = Title;
				OnBookSet();
				}
			}

		public EPUBBrowserViewModel EPUBViewModel
			{
			get { return fEPUBViewModel; }
			}

		public bool IsPictureBook
			{
			get
				{
				// picture book
				return PictureBook != null;
				}
			}

		public bool IsEPUBBook
			{
			get
				{
				// epub book
				return EPUBBook != null;
				}
			}

		public bool UsesZoom									// has either epub or picture book
			{
			get { return fUsesZoom; }
			private set
				{
				if (fUsesZoom != value)
					{
					fUsesZoom = value;
					NotifyOfPropertyChange(() => UsesZoom);
					}
				}
			}

		public bool IsFixedLayout
			{
			get { return fIsFixedLayout; }
			private set
				{
				if (fIsFixedLayout != value)
					{
					fIsFixedLayout = value;
					NotifyOfPropertyChange(() => IsFixedLayout);
					}
				}
			}

		/// <summary>
		/// Always false for picture books and before any book is set.
		/// </summary>
		public bool IsRightToLeft
			{
			get
				{
				return EPUBBook != null && EPUBBook.IsRightToLeft ? true : false;
				}
			}

		/// <summary>
		/// Empty when no book is set. Handle(HighlightStatsEvent) then ignores every message,
		/// because it drops messages whose ISBN is empty.
		/// </summary>
		public string ISBN
			{
			get
				{
				if (IsPictureBook) { return PictureBook.ISBN; }		// Picture Book
				if (IsEPUBBook) { return EPUBBook.ISBN; }			// EPUB book

				return String.Empty;
				}
			}

		public bool IsDictionary
			{
			get
				{
				return false;	
				}
			}

		/// <summary>
		/// Besides the flag, changes refresh both menu labels and the button text in
		/// NavigationText.
		/// </summary>
		public bool ShowNavigation								// show navigation panel
			{
			get { return fShowNavigation; }
			set
				{
				if (fShowNavigation != value)
					{
					fShowNavigation = value;
					NotifyOfPropertyChange(() => ShowNavigation);
					NotifyOfPropertyChange(() => NavigationAutomationLabel);
					NotifyOfPropertyChange(() => NavigationMenuLabel);
					OnShowNavigationChanged();
					}
				}
			}

		/// <summary>
		/// Gives the same text as NavigationMenuLabel; the two exist so the context menu and the
		/// view menu can bind separately.
		/// </summary>
		public string NavigationAutomationLabel					
			{
			// for context menu
			get { return ShowNavigation ? Resources.HideNavigationMenu : Resources.ShowNavigationMenu; }
			}

		public string NavigationMenuLabel
			{
			// for view menu
			get { return ShowNavigation ? Resources.HideNavigationMenu : Resources.ShowNavigationMenu; }
			}

		public string NavigationText
			{
			get { return fNavigationText; }
			private set
				{
				if (fNavigationText != value)
					{
					fNavigationText = value;
					NotifyOfPropertyChange(() => NavigationText);
					}
				}
			}

        public bool ShowOutline
            {
            get { return fShowOutline; }
            private set
                {
                if (fShowOutline != value)
                    {
                    fShowOutline = value;
                    NotifyOfPropertyChange(() => ShowOutline);
                    NotifyOfPropertyChange(() => OutlineAutomationLabel);
                    NotifyOfPropertyChange(() => OutlineMenuLabel);
                    }
                }
            }

        public string OutlineAutomationLabel
            {
			// for context menu
			get { return ShowOutline ? Resources.HideOutlineMenu : Resources.ShowOutlineMenu; }
            }

        public string OutlineMenuLabel
            {
			// for view menu
            get { return ShowOutline ? Resources.HideOutlineMenu : Resources.ShowOutlineMenu; }
            }

        public bool ShowPageNumbers
            {
            get { return fShowPageNumbers; }
            private set
                {
                if (fShowPageNumbers != value)
                    {
                    fShowPageNumbers = value;
                    NotifyOfPropertyChange(() => ShowPageNumbers);
                    NotifyOfPropertyChange(() => PageNumbersAutomationLabel);
                    NotifyOfPropertyChange(() => PageNumbersMenuLabel);
                    }
                }
            }

        public string PageNumbersAutomationLabel
            {
			// for context menu
            get { return ShowPageNumbers ? Resources.HidePageNumbersMenu : Resources.ShowPageNumbersMenu; }
            }

        public string PageNumbersMenuLabel
            {
			// for view menu
			get { return ShowPageNumbers ? Resources.HidePageNumbersMenu : Resources.ShowPageNumbersMenu; }
            }

		/// <summary>
		/// Only ToolbarMenuLabel depends on this flag, so only that label is refreshed with it.
		/// </summary>
		public bool ShowToolbar
            {
			get { return fShowToolbar; }
			set
				{
				if (fShowToolbar != value)
					{
					fShowToolbar = value;
					NotifyOfPropertyChange(() => ShowToolbar);
					NotifyOfPropertyChange(() => ToolbarMenuLabel);
					}
				}
			}

		public string ToolbarMenuLabel
			{
			// for view menu
			get { return ShowToolbar ? Resources.HideToolbar : Resources.ShowToolbar; }
			}

		/// <summary>
		/// For a picture book titled "Atlas" under brand "Shelf", this yields "Atlas - Shelf"; with
		/// no book it is the brand name alone.
		/// </summary>
		public string Title
			{
			get
				{
				if (IsPictureBook) { return PictureBook.Title + " - " + fBrand.BrandName; }		// Picture Book
				if (IsEPUBBook) { return EPUBBook.Title + " - " + fBrand.BrandName; }			// EPUB book

				return fBrand.BrandName;
				}
			}

		public string Url
			{
			get
				{
				if (IsPictureBook) { return PictureBook.URL;}		// Picture Book
				if (IsEPUBBook) { return EPUBBook.URL;}				// EPUB book

				return String.Empty;
				}
			}

		/// <summary>
		/// EPUB books use their BookID; picture books, and the case with no book, fall back to Url.
		/// </summary>
		public string BookId
			{
			get
				{
				return IsEPUBBook ? EPUBBook.BookID : Url;
				}
			}

		/// <summary>
		/// EPUB books prefer their URL and fall back to BookID only when the URL is null, empty or
		/// whitespace; picture books use Url.
		/// </summary>
		public string StateKey
			{
				// Review: this preserves the way that zoom and scroll glitched on some picture books where we used to use BookID to track the state key and maybe multiple books (different URLs) might share a common BookID.  However, this fails to distinguish between different bookids for the same book URL, such as when entering through different TOC entry points.  So we will experiment like this.
			get
			    {
			    if(IsEPUBBook)
			        {
					if (!string.IsNullOrWhiteSpace(EPUBBook.URL)) { return EPUBBook.URL; }     // EPUB Book with valid URL

			        return EPUBBook.BookID;
			        }
			    return Url; }
			}

		/// <summary>
		/// Looks up the asset kind for the book's Url and returns the small icon for that kind.
		/// </summary>
		public ImageSource Icon
			{
			get
				{
				return fImageResource.GetIconForKind(fAssetManager.GetKind(Url), IconSize.Small);
				}
			}

		//
		// search
		//

		public string SearchText
			{
			// Reads and writes the Smart text of SearchTerms, which creates a terms object on
			// first use.
			get { return SearchTerms.Smart; }
			set
				{
				SearchTerms.Smart = value;
				NotifyOfPropertyChange(() => SearchText);
				}
			}

		/// <summary>
		/// Created lazily on first read and never replaced afterwards.
		/// </summary>
		public WSearchTerms SearchTerms
			{
			get { return fTerms ?? (fTerms = new WSearchTerms()); }
			// The setter does not store the object it is given; it copies only its Smart text into
			// the existing instance. Null counts as an empty string, and an unchanged text returns
			// early without notifications.
			set
				{
				var smartText = value == null ? string.Empty : value.Smart;
				if (SearchTerms.Smart.Equals(smartText))
					{
					return;
					}

				SearchTerms.Smart = smartText;

				NotifyOfPropertyChange(() => SearchTerms);
				NotifyOfPropertyChange(() => SearchText);
				}
			}

		public WSearchResults SearchResults { get; set; }					// Search Results

		public List<string> SearchHistory
			{
			// Each read builds a new list of the stored book searches' terms, so bound views see
			// changes only after a SearchHistory notification, as raised by RefreshHistory.
			get { return fRecentSearches.BookSearchList.Cast<WRecentSearch>().Select(rs => rs.fTerms).ToList(); }
			}

		public ObservableCollection<string> SearchSuggestions { get; private set; }

		public ObservableCollection<BookDataViewModel> BookData
			{
			// different views for book (TOC/notes/terms/figures/etc.)
			get { return fBookData; }
			}

		public HighlighterListViewModel HighlightersViewModel
			{
			// Resolved from the IoC container on first read and cached.
			get { return fHighlightersViewModel ?? (fHighlightersViewModel = IoC.Get<HighlighterListViewModel>()); }
			}

		public DRMNotifyViewModel DRMNotifyViewModel
			{
			get
				{
				if (fDRMNotifyViewModel == null)
					{
					fDRMNotifyViewModel = new DRMNotifyViewModel();
					}

				return fDRMNotifyViewModel;
				}
			}

		/// <summary>
		/// Null assignments and reassigning the current model are ignored. Status is refreshed too,
		/// because it reads from the selected model.
		/// </summary>
		public BookDataViewModel SelectedDataViewModel
			{
			get { return fSelectedDataViewModel; }
			set
				{
				if (value != null && fSelectedDataViewModel != value)
					{
					fSelectedDataViewModel = value;
					NotifyOfPropertyChange(() => SelectedDataViewModel);
					NotifyOfPropertyChange(() => Status);
					}
				}
			}

		public TableOfContentsViewModel TableOfContentsViewModel
			{
			get { return fTableOfContentsViewModel; }
			}

		public NotesListViewModel NotesListViewModel
			{
			get { return fNotesListViewModel; }
			}

		public TermsListViewModel TermsListViewModel
			{
			get { return fTermsListViewModel; }
			}

		public FigureListViewModel FigureListViewModel
			{
			get { return fFigureListViewModel; }
			}

		public BookmarkListViewModel BookmarkListViewModel
			{
			get { return fBookmarkListViewModel; }
			}

		/// <summary>
		/// No equality check, so every assignment, ToggleCover included, raises all three
		/// notifications.
		/// </summary>
		public bool IsCoverViewDisplayed
			{
			get { return fIsCoverViewDisplayed; }
			set
				{
				fIsCoverViewDisplayed = value;
				NotifyOfPropertyChange(() => IsCoverViewDisplayed);
				NotifyOfPropertyChange(() => CoverViewAutomationLabel);
				NotifyOfPropertyChange(() => CoverViewMenuLabel);
				}
			}

		public string CoverViewAutomationLabel
			{
			get { return IsCoverViewDisplayed ? Resources.HideCover : Resources.ShowCover; }
			}

		public string CoverViewMenuLabel
			{
			get { return IsCoverViewDisplayed ? Resources.HideCover : Resources.ShowCover; }
			}

		/// <summary>
		/// Empty until a data view is selected; child Status changes are forwarded through
		/// OnBookDataPropertyChanged.
		/// </summary>
		public string Status
			{
			get
				{
				return SelectedDataViewModel != null ? SelectedDataViewModel.Status : String.Empty;
				}
			}

		#endregion Public Properties

		#region Viewing Modes

		/// <summary>
		/// The checks run in order and the first match wins: single-page and browser share one
		/// icon, facing-pages and reading share another, and no selected mode falls back to the
		/// browser icon.
		/// </summary>
		public ImageSource ViewIcon
			{
			get
				{
				if (IsBrowserView || IsSinglePageView) { return fImageResource.BrowserViewMenu32; }
				if (IsColumnView) { return fImageResource.ColumnViewMenu32; }
				if (IsContinuousView) { return fImageResource.ContinuousViewMenu32; }
				if (IsReadingView || IsFacingPagesView) { return fImageResource.ReadingViewMenu32; }

				return fImageResource.BrowserViewMenu32;
				}
			}

		public bool IsBrowserViewEnabled											// EPUB books
			{
			get { return false; }
			}

		public bool IsBrowserView
			{
			get { return fIsBrowserView; }
			set
				{
				if (fIsBrowserView != value)
					{
					fIsBrowserView = value;
					NotifyOfPropertyChange(() => IsBrowserView);
					NotifyOfPropertyChange(() => BrowserViewAccName);
					// ViewIcon is refreshed only when a mode turns on. The switching methods
					// always set the chosen flag true last, so the icon updates once per switch.
					if (value == true) { NotifyOfPropertyChange(() => ViewIcon); }
					}
				}
			}

		/// <summary>
		/// Adds a trailing space after the view name and appends the Selected text when active. An
		/// inactive view keeps the trailing space. The other AccName properties follow the same
		/// pattern.
		/// </summary>
		public string BrowserViewAccName
			{
			get
				{
				string name = String.Format("{0} ", Resources.BrowserView);
				if (IsBrowserView) { name += Resources.Selected; }
				return name;
				}
			}

		public bool IsColumnViewEnabled											// EPUB books
			{
			get { return false; }
			}

		public bool IsColumnView
			{
			get { return fIsColumnView; }
			set
				{
				if (fIsColumnView != value)
					{
					fIsColumnView = value;
					NotifyOfPropertyChange(() => IsColumnView);
					NotifyOfPropertyChange(() => ColumnViewAccName);
					if (value == true) { NotifyOfPropertyChange(() => ViewIcon); }
					}
				}
			}

		public string ColumnViewAccName
			{
			get
				{
				string name = String.Format("{0} ", Resources.ColumnView);
				if (IsColumnView) { name += Resources.Selected; }
				return name;
				}
			}

		public bool IsReadingViewEnabled											// EPUB books
			{
			get { return false; }
			}

		public bool IsReadingView
			{
			get { return fIsReadingView; }
			set
				{
				if (fIsReadingView != value)
					{
					fIsReadingView = value;
					NotifyOfPropertyChange(() => IsReadingView);
					NotifyOfPropertyChange(() => ReadingViewAccName);
					if (value == true) { NotifyOfPropertyChange(() => ViewIcon); }
					}
				}
			}

		public string ReadingViewAccName
			{
			get
				{
				string name = String.Format("{0} ", Resources.ReadingView);
				if (IsReadingView) { name += Resources.Selected; }
				return name;
				}
			}

		/// <summary>
		/// Turns off while a screen reader is active; single-page view stays available in that
		/// case.
		/// </summary>
		public bool IsContinuousViewEnabled											// Picture book only
			{
			get { return IsPictureBook && !IsAutomationEnabled; }
			}

		public bool IsContinuousView
			{
			get { return fIsContinuousView; }
			set
				{
				if (fIsContinuousView != value)
					{
					fIsContinuousView = value;
					NotifyOfPropertyChange(() => IsContinuousView);
					NotifyOfPropertyChange(() => ContinuousViewAccName);
					if (value == true) { NotifyOfPropertyChange(() => ViewIcon); }
					}
				}
			}

		public string ContinuousViewAccName
			{
			get
				{
				string name = String.Format("{0} ", Resources.ContinuousView);
				if (IsContinuousView) { name += Resources.Selected; }
				return name;
				}
			}

		public bool IsFacingPagesViewEnabled										// Picture book only
			{
			get { return IsPictureBook && !IsAutomationEnabled; }
			}

		public bool IsFacingPagesView
			{
			get { return fIsFacingPagesView; }
			set
				{
				if (fIsFacingPagesView != value)
					{
					fIsFacingPagesView = value;
					NotifyOfPropertyChange(() => IsFacingPagesView);
					NotifyOfPropertyChange(() => FacingPagesViewAccName);
					if (value == true) { NotifyOfPropertyChange(() => ViewIcon); }
					}
				}
			}

		public string FacingPagesViewAccName
			{
			get
				{
				string name = String.Format("{0} ", Resources.FacingPages);
				if (IsFacingPagesView) { name += Resources.Selected; }
				return name;
				}
			}

		public bool IsSinglePageViewEnabled											// Picture book only
			{
			get { return IsPictureBook; }
			}

		public bool IsSinglePageView
			{
			get { return fIsSinglePageView; }
			set
				{
				if (fIsSinglePageView != value)
					{
					fIsSinglePageView = value;
					NotifyOfPropertyChange(() => IsSinglePageView);
					NotifyOfPropertyChange(() => SinglePageViewAccName);
					if (value == true) { NotifyOfPropertyChange(() => ViewIcon); }
					}
				}
			}

		public string SinglePageViewAccName
			{
			get
				{
				string name = String.Format("{0} ", Resources.SinglePageView);
				if (IsSinglePageView) { name += Resources.Selected; }
				return name;
				}
			}

		/// <summary>
		/// Built on first read from the related items of the book's Url and kept for the rest of
		/// the screen's lifetime.
		/// </summary>
		public ReadOnlyCollection<MenuItemViewModel> ContextItems									// for right click menu
			{
			get
				{
				if (fContextItems == null)
					{
					LoadContextItems();
					}

				return fContextItems;
				}
			}

		#endregion Viewing Modes

		#region Public Methods

		/// <summary>
		/// The first non-null controller wins and later calls are ignored; FreeResources clears it
		/// again.
		/// </summary>
		public void SetTextToSpeech(ITextToSpeech tts)
			{
			if (fTextToSpeech == null && tts != null)
				{
				fTextToSpeech = tts;
				fTextToSpeech.IsSpeakingChanged += OnIsSpeakingChanged;
				}
			}

		/// <summary>
		/// Both speech states report false when no controller is attached.
		/// </summary>
		public bool IsSpeaking
			{
			get
				{
				if (fTextToSpeech == null)
					{
					return false;
					}

				return fTextToSpeech.IsSpeaking();
				}
			}

		public bool IsPaused
			{
			get
				{
				if (fTextToSpeech == null)
					{
					return false;
					}

				return fTextToSpeech.IsPaused();
				}
			}

		/// <summary>
		/// Ticks every 500 ms. Once FreeResources clears the controller, the next tick stops and
		/// detaches the timer.
		/// </summary>
		void OnCheckTTS(object sender, EventArgs e)
			{
			if (fTextToSpeech == null)
				{
				fPauseTimer.Stop();
				fPauseTimer.Tick -= OnCheckTTS;
				return;
				}

			// detect change in pause status (only occurs as a result of pausing or resuming via keyboard)
			if (fTextToSpeech.IsPaused() != fSpeechPaused)
				{
				fSpeechPaused = fTextToSpeech.IsPaused();
				NotifyOfPropertyChange(() => IsSpeaking);
				NotifyOfPropertyChange(() => IsPaused);
				// Makes WPF re-run CanExecute on commands, so controls that depend on the speaking
				// and paused states update.
				CommandManager.InvalidateRequerySuggested();
				}
			}

		/// <summary>
		/// Raised by the speech controller; it refreshes the same states as the pause poll.
		/// </summary>
		void OnIsSpeakingChanged(object sender, EventArgs e)
			{
			// refresh speaking states
			NotifyOfPropertyChange(() => IsSpeaking);
			NotifyOfPropertyChange(() => IsPaused);
			CommandManager.InvalidateRequerySuggested();
			}

		/// <summary>
		/// First non-null controller wins; later calls are ignored until FreeResources clears it.
		/// </summary>
		public void SetZoomController(IZoom z)
			{
			if (fZoom == null && z != null)
				{
				fZoom = z;
				fZoom.IsInPanModeChanged += OnIsInPanModeChanged;
				}
			}

		/// <summary>
		/// Forwards to the zoom controller. Without one, it reads false and ignores writes. The
		/// change notification comes from the controller's event, not from the setter.
		/// </summary>
		public bool IsInPanMode
			{
			get
				{
				return fZoom != null ? fZoom.IsInPanMode : false;
				}
			set
				{
				if (fZoom != null)
					{
					fZoom.IsInPanMode = value;
					}
				}
			}

		void OnIsInPanModeChanged(object sender, EventArgs e)
			{
			NotifyOfPropertyChange(() => IsInPanMode);
			}

		public void ToggleNavigation()
			{
			ShowNavigation = !ShowNavigation;
			}

		public void ToggleCover()
			{
			IsCoverViewDisplayed = !IsCoverViewDisplayed;
			}

		public void ToggleToolbar()
			{
			ShowToolbar = !ShowToolbar;
			}

		/// <summary>
		/// Has no effect until a zoom controller has been attached.
		/// </summary>
		public void TogglePanMode()
			{
			IsInPanMode = !IsInPanMode;
			}

		public void ToggleOutline()
			{
			ShowOutline = !ShowOutline;
			}

		public void TogglePageNumbers()
			{
			ShowPageNumbers = !ShowPageNumbers;
			}

		public void BrowserView()
			{
			}

		public void ColumnView()
			{
			}

		public void ReadingView()
			{
			}

		/// <summary>
		/// Turns the other two picture-book modes off before turning this one on, so at most one of
		/// the three is true. It does nothing for EPUB books, and it raises ViewChanged even if
		/// this mode was already active.
		/// </summary>
		public void ContinuousView()											// Picture book only
			{
			if (IsPictureBook)
				{
				IsSinglePageView = false;
				IsFacingPagesView = false;
				IsContinuousView = true;

				if (ViewChanged != null)
					{
					ViewChanged(this, EventArgs.Empty);
					}
				}
			}

		/// <summary>
		/// Same pattern as ContinuousView, with single-page as the mode turned on.
		/// </summary>
		public void SinglePageView()											// Picture book only
			{
			if (IsPictureBook)
				{
				IsContinuousView = false;
				IsFacingPagesView = false;
				IsSinglePageView = true;

				if (ViewChanged != null)
					{
					ViewChanged(this, EventArgs.Empty);
					}
				}
			}

		/// <summary>
		/// Same pattern as ContinuousView, with facing pages as the mode turned on.
		/// </summary>
		public void FacingPagesView()											// Picture book only
			{
			if (IsPictureBook)
				{
				IsContinuousView = false;
				IsSinglePageView = false;
				IsFacingPagesView = true;

				if (ViewChanged != null)
					{
					ViewChanged(this, EventArgs.Empty);
					}
				}
			}     

		public ICommand ClearSearchHistoryCommand
			{
			// Created on first read; the command parameter is ignored.
			get { return fClearSearchHistoryCommand ?? (fClearSearchHistoryCommand = new RelayCommand(param => ClearSearchHistory())); }
			}

		public void ClearSearchHistory()
			{
			SearchHistory.Clear();
			// Clears the stored "book" search category, then notifies so bound views rebuild
			// SearchHistory.
			fRecentSearches.ClearRecentlySearched("book");
			NotifyOfPropertyChange(() => SearchHistory);
			}

		/// <summary>
		/// True when the current search terms are not empty.
		/// </summary>
		public bool HasSearch()
			{
            if (SearchTerms.IsEmpty())
                { 
                return false; 
                }
            return true;
			}

		public void RefreshSuggestions()
			{
			// Clearing first keeps suggestions from a previous query from mixing with new ones;
			// with no book, the list stays empty.
			SearchSuggestions.Clear();

			if (fPictureBook != null)
				{
				// Picture books give completions for the current SearchText.
				foreach (string suggestion in fPictureBook.Autocomplete(SearchText))
					{
					SearchSuggestions.Add(suggestion);
					}
				}
			else if (EPUBViewModel != null)
				{
				// For EPUB books, the suggestions come from the contents view model and do not
				// depend on SearchText.
				foreach (string suggestion in EPUBViewModel.TableOfContentsViewModel.Suggestions)
					{
					SearchSuggestions.Add(suggestion);
					}
				}
			}

		public void RefreshHistory()
			{
			NotifyOfPropertyChange(() => SearchHistory);
			}

		/// <summary>
		/// Handler for section navigation updates; it copies both captions and raises their
		/// notifications.
		/// </summary>
		public void OnUpdateSectionNavigation(object sender, SectionNavigationEventArgs e)
			{
			PreviousSectionText = e.PreviousSectionText;
			NextSectionText = e.NextSectionText;

			NotifyOfPropertyChange(() => PreviousSectionText);
			NotifyOfPropertyChange(() => NextSectionText);
			}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// The first call creates PersistState, which fixes its key from StateKey at that moment.
		/// </summary>
		private void BookViewModelViewAttached(object sender, ViewAttachedEventArgs e)
			{
			PersistState.AttachView(e.View);
			}

		/// <summary>
		/// Each block runs only while its field is null, so a second book assignment never rebuilds
		/// models that already exist. The EPUB browser must be built before the contents block,
		/// because EPUB contents come from it.
		/// </summary>
		private void OnBookSet()
			{
			// Bookmarks
			if (fBookmarkListViewModel == null)
				{
				fBookmarkListViewModel = IoC.Get<BookmarkListViewModel>();

				if (IsPictureBook)
					{
					fBookmarkListViewModel.Init(PictureBook);
					}
				else if (IsEPUBBook)
					{
					fBookmarkListViewModel.Init(EPUBBook);
					}

				// Bookmarks are not put in BookData, but their Status changes are still forwarded.
				fBookmarkListViewModel.PropertyChanged += OnBookDataPropertyChanged;
				}

			// EPUB Browser
			if (fEPUBViewModel == null)
				{
				if (IsEPUBBook)
					{
					fEPUBViewModel = new EPUBBrowserViewModel(fLog, fEventAggregator, fImageResource);
					fEPUBViewModel.Init(EPUBBook);
					// For EPUB books, fixed layout and zoom are settled in OnPageLoaded once the
					// browser reports a load.
					fEPUBViewModel.Loaded += OnPageLoaded;
					}
				}

			if (fTableOfContentsViewModel == null)
				{
				if (IsPictureBook)
					{
					PictureBookTableOfContentsViewModel picTableOfContentsViewModel = IoC.Get<PictureBookTableOfContentsViewModel>();
					picTableOfContentsViewModel.Init(PictureBook);
					fTableOfContentsViewModel = picTableOfContentsViewModel;
					}
				else if (IsEPUBBook)
					{
					fTableOfContentsViewModel = fEPUBViewModel.TableOfContentsViewModel;
					}

				if (fTableOfContentsViewModel != null)
					{
					fTableOfContentsViewModel.PropertyChanged += OnBookDataPropertyChanged;
					}
				}

			if (fNotesListViewModel == null)
				{
				NotesListViewModel notesViewModel = IoC.Get<NotesListViewModel>();
				// Notes are keyed by ISBN, which is available because the book field is already
				// set.
				notesViewModel.Init(ISBN);

				if (IsPictureBook)
					{
					// Copying highlights is allowed only when the copy DRM limit is not zero; for
					// example, a limit of 0 disables it.
					notesViewModel.CopyHighlightsAllowed = (PictureBook.CopyDRMLimit != 0);
					}

				fNotesListViewModel = notesViewModel;
				fNotesListViewModel.PropertyChanged += OnBookDataPropertyChanged;
				}

			if (fTermsListViewModel == null)
				{
				TermsListViewModel termsViewModel = IoC.Get<TermsListViewModel>();

				if (IsPictureBook)
					{
					termsViewModel.Init(PictureBook);
					}
				else if (IsEPUBBook)
					{
					// EPUB terms are wrapped in a terms manager built from the book; picture books
					// pass the book directly.
					termsViewModel.Init(new WTermsManager(EPUBBook));
					}

				fTermsListViewModel = termsViewModel;
				fTermsListViewModel.PropertyChanged += OnBookDataPropertyChanged;
				}

			if (fFigureListViewModel == null)
				{
				FigureListViewModel figureViewModel = IoC.Get<FigureListViewModel>();

				// Only EPUB books initialise the figure list; for picture books, HasFigures below
				// decides whether it is shown.
				if (IsEPUBBook)
					{
					figureViewModel.Init(EPUBBook);
					}

				fFigureListViewModel = figureViewModel;
				fFigureListViewModel.PropertyChanged += OnBookDataPropertyChanged;
				}

			// Panel order is contents, then terms and figures only when they have entries, then
			// notes last.
			if (fBookData == null)
				{
				fBookData = new ObservableCollection<BookDataViewModel>();
				if (TableOfContentsViewModel != null) { fBookData.Add(TableOfContentsViewModel); }
				if (TermsListViewModel != null && TermsListViewModel.HasTerms) { fBookData.Add(TermsListViewModel); }
				if (FigureListViewModel != null && FigureListViewModel.HasFigures) { fBookData.Add(FigureListViewModel); }
				fBookData.Add(NotesListViewModel);

				// Notes are always added, so the count is at least one and the first panel becomes
				// the selection.
				if (fBookData.Count > 0)
					{
					fSelectedDataViewModel = BookData[0];
					}
				}
			}

		/// <summary>
		/// Only "Status" changes are passed on, and the child that raised it does not matter, since
		/// Status always reads the selected model.
		/// </summary>
		private void OnBookDataPropertyChanged(object sender, PropertyChangedEventArgs e)
			{
			if (e.PropertyName.Equals("Status"))
				{
				NotifyOfPropertyChange(() => Status);
				}
			}

		/// <summary>
		/// Only EPUB browser models subscribe here, so this runs for EPUB books. Fixed layout is
		/// known only once the browser model has loaded a page.
		/// </summary>
		private void OnPageLoaded(object sender, EventArgs e)
			{
			UsesZoom = IsPictureBook || IsEPUBBook;

			IsFixedLayout = IsPictureBook || ((IsEPUBBook) && EPUBViewModel.IsFixedLayout);
			}

        /// <summary>
        /// Messages for other books, and every message when this screen has no ISBN, are ignored.
        /// Matching deltas are summed until FreeResources reports them.
        /// </summary>
        public void Handle(HighlightStatsEvent message)
			{
			// highlight statistics event
			if (String.IsNullOrEmpty(message.ISBN) || !message.ISBN.Equals(ISBN))
				{
				return;
				}

			fHighlightStatsDelta += message.HighlightDelta;
			fNoteStatsDelta += message.NotesDelta;
			}

		/// <summary>
		/// Refreshes the automation flag and, through its setter, the continuous and facing-page
		/// availability.
		/// </summary>
		public void Handle(ScreenReaderStatusEvent message)
			{
			// Set automation status for the View
			IsAutomationEnabled = message.IsEnabled;
			}

		//
		// Picture book
		//
		private void OnBookRefReleasing(object sender, EventArgs e)
			{
			try
                {
                TryClose();
                }
            catch (NotSupportedException)
                {
                }
			}

		/// <summary>
		/// The button text uses separate resource strings from the two menu labels.
		/// </summary>
		private void OnShowNavigationChanged()
			{
			// Show proper text for button
			NavigationText = ShowNavigation ? Bookshelf.Shell.Properties.Resources.HideNavigation : Bookshelf.Shell.Properties.Resources.ShowNavigation;
			}

		//
		// context menu (related items)
		//
		private void LoadContextItems()
			{
			// Related items are looked up by the book's Url.
			var list = new List<MenuItemViewModel>();

			var bookRank = new WBookRank(Url);
			AddBookRankItemsToMenu(bookRank.Items, list);

			fContextItems = new ReadOnlyCollection<MenuItemViewModel>(list);
			}

		/// <summary>
		/// Recursive. For each item the first matching rule wins: separator, submenu, asset link
		/// (AssetID 0 or more), category link (CategoryID 0 or more), then a plain label. For
		/// example, an item with AssetID 0 and CategoryID 5 becomes an asset link.
		/// </summary>
		private void AddBookRankItemsToMenu(System.Collections.ArrayList items, List<MenuItemViewModel> list)
			{
			foreach (WBookRank item in items)
				{
				if (item.IsSeparator)
					{
					list.Add(new MenuItemViewModel());
					continue;
					}

				if (item.HasChildren)
					{
					var submenu = new MenuItemViewModel(item.Text);

					var childItems = new List<MenuItemViewModel>();
					AddBookRankItemsToMenu(item.Items, childItems);
					submenu.Items = new ReadOnlyCollection<MenuItemViewModel>(childItems);

					list.Add(submenu);
					continue;
					}

				if (item.AssetID >= 0)
					{
					string url = fAssetManager.GetURL(item.AssetID);
					list.Add(new MenuItemViewModel(item.Text, new ShowAssetCommand(fEventAggregator, url)));
					continue;
					}

				if (item.CategoryID >= 0)
					{
					list.Add(new MenuItemViewModel(item.Text, new ShowCategoryCommand(fEventAggregator, item.CategoryID)));
					continue;
					}

				list.Add(new MenuItemViewModel(item.Text));
				}

			// if no items, show no items
			if (list.Count == 0)
				{
				list.Add(new MenuItemViewModel(Resources.NoRelatedItems));
				}
			}

		/// <summary>
		/// Runs on every activation, so the content-open report for this ISBN can repeat while the
		/// tab stays open.
		/// </summary>
		protected override void OnActivate()
			{
			base.OnActivate();
			WBigBrother.ContentOpen(ISBN);
			}

		protected override void OnDeactivate(bool close)
			{
			// When tab is closing
			base.OnDeactivate(close);

			// Only a real close tears down state. Closing is raised first, so its handlers still
			// see the book and the child models.
			if (close)
				{
				Closing(this, new RoutedEventArgs());
				FreeResources();
				}
			}

		/// <summary>
		/// Detaches every handler this screen registered, so the controllers and child models no
		/// longer reference it. The book fields themselves are kept, so ISBN is still valid for the
		/// reports at the end.
		/// </summary>
		public void FreeResources()
			{
			// Free any other references to book
			// TextToSpeech will otherwise continue to play even after closing last book tab
			if (fTextToSpeech != null)
				{
				fTextToSpeech.IsSpeakingChanged -= OnIsSpeakingChanged;
				}
			fTextToSpeech = null;

			if (fZoom != null)
				{
				fZoom.IsInPanModeChanged -= OnIsInPanModeChanged;
				}
			fZoom = null;

			if (IsPictureBook)
				{
				PictureBook.BookRefReleasing -= OnBookRefReleasing;
				}
			else if (IsEPUBBook)
				{
				EPUBBook.BookRefReleasing -= OnBookRefReleasing;
				}

			// Bookmarks
			if (fBookmarkListViewModel != null)
				{
				fBookmarkListViewModel.PropertyChanged -= OnBookDataPropertyChanged;
				// Bookmarks are freed here because they are not part of BookData and would
				// otherwise be missed by the loop below.
				fBookmarkListViewModel.FreeResources();
				}
			fBookmarkListViewModel = null;

			// Table of contents
			if (fTableOfContentsViewModel != null)
				{
				fTableOfContentsViewModel.PropertyChanged -= OnBookDataPropertyChanged;
				}
			fTableOfContentsViewModel = null;

			if (fEPUBViewModel != null)
				{
				fEPUBViewModel.Loaded -= OnPageLoaded;
				// Speech is stopped before disposal so EPUB playback does not outlive the tab.
				fEPUBViewModel.StopSpeak();            // StopSpeak of EPUBView that called view model Text-To-Speech Singleton.
				fEPUBViewModel.Dispose();
				}
			fEPUBViewModel = null;

			// Notes
			if (fNotesListViewModel != null)
				{
				fNotesListViewModel.PropertyChanged -= OnBookDataPropertyChanged;
				}
			fNotesListViewModel = null;

			// Terms
			if (fTermsListViewModel != null)
				{
				fTermsListViewModel.PropertyChanged -= OnBookDataPropertyChanged;
				}
			fTermsListViewModel = null;

			// Figures
			if (fFigureListViewModel != null)
				{
				fFigureListViewModel.PropertyChanged -= OnBookDataPropertyChanged;
				}
			fFigureListViewModel = null;

			if (fBookData != null)
				{
				// Contents, terms, figures and notes are freed through this list; their handlers
				// were detached above.
				foreach (BookDataViewModel model in fBookData)
					{
					if (model != null)
						{
						model.FreeResources();
						}
					}
				fBookData.Clear();
				}

			fSelectedDataViewModel = null;
			fBookData = null;

			// The close report and the statistics use the deltas gathered by
			// Handle(HighlightStatsEvent) since the screen opened.
			WBigBrother.ContentClose(ISBN);
			WBigBrother.ContentStats(ISBN, fNoteStatsDelta, fHighlightStatsDelta);
			// Publishes the same totals on the event aggregator for subscribers that track note
			// and highlight counts.
			this.fEventAggregator.Publish(new NotesStatsEvent(fNoteStatsDelta, fHighlightStatsDelta));
			}

		#endregion Private Methods
		}
	}
