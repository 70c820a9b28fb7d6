namespace Bookshelf.Shell.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using System.Windows.Input;
	using System.Windows.Documents;
	using System.Drawing;
	using System.Xml.Linq;

    using JalreRio.Controls;
    using JalreRio.Core;
	using Caliburn.Micro;
    using Autofac;
	using Bookshelf.Core;
	using Bookshelf.Base;
	using Bookshelf.Core.Interfaces;
	using Bookshelf.Shell.Browser;
	using Bookshelf.Shell.Controls;
	using Bookshelf.Shell.Events;
	using Bookshelf.Shell.Properties;

	using ContextMenuEventArgs = Bookshelf.Shell.Browser.ContextMenuEventArgs;
	using ToolTipEventHandler = Bookshelf.Shell.Controls.ToolTipEventHandler;
	using Image = System.Windows.Controls.Image;

	public class EPUBBrowserViewModel : BrowserViewModel, IBookViewer, IDisposable, ITextToSpeech, IZoom, IResizeText,
		IOutlineControl, IFastHighlights, IHandle<ScreenReaderStatusEvent>, IHandle<PageRequestEvent>
	{
		#region Fields

		public WBookmark Bookmark { get; private set; }

		private readonly ILogEx fLog;							///< Logging functions
		private readonly IEventAggregator fEventAggregator;
		private readonly ImageResource fImageResource;
		private List<UIElement> fChildren;
		private WEPUBSearchResults fSearchResults;
		private WEPUBBookHighlights fBookHighlights;		///< Cached highlights
		private ResizeData fResizeData;						///< Cached state so we can keep same position on resize
		private EPUBScriptBridge fMainScriptBridge;
		private EPUBScriptBridge fFirstFrameScriptBridge;
		private EPUBScriptBridge fSecondFrameScriptBridge;
		private List<EPUBScriptBridge> fScriptBridgeList;
		private WEPUBBookNavigation fBookNav;
		private WTextToSpeech fTextToSpeech;
		private Dictionary<Guid, WEPUBBookScore> fBookScores;
		private string fPreviousSectionText;					///< Previous section text for nav controls
		private string fNextSectionText;						///< Next section text for nav controls
		private bool fIsFastHighlightActive;					///< Whether fast highlight mode is active
		private readonly object fLock;

		#endregion

		#region Constructors

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// 
		/// </summary>
		/// <param name="log"></param>
		/// <param name="imageResource"></param>
		/// <param name="eventAggregator"></param>
		/// -------------------------------------------------------------------------------------------
		public EPUBBrowserViewModel(ILogEx log, IEventAggregator eventAggregator, ImageResource imageResource)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
            fLock = new object();
            fEventAggregator.Subscribe(this);
			fImageResource = imageResource;
			fChildren = new List<UIElement>();
			fSearchResults = null;
			fMainScriptBridge = null;
			fFirstFrameScriptBridge = null;
			fSecondFrameScriptBridge = null;
			fScriptBridgeList = new List<EPUBScriptBridge>();
			fBookNav = new WEPUBBookNavigation();
            SetFastHighlightMode(false);
            fTextToSpeech = new WTextToSpeech();
            fTextToSpeech.IsSpeakingChanged += OnIsSpeakingChanged;
			IsBookView = true;
		}

		#endregion
		#region Properties

		public string CurrentUrl
		{
			get { return fBookNav.CurrentURL; }
		}
		
		public bool IsFixedLayout
		{
			get { return fBookNav.IsFixedLayout; }
		}

		public WEPUBBook Book
		{
			get { return fBookNav.Book; }
		}

		private EPUBTableOfContentsViewModel fTableOfContentsViewModel;
		public EPUBTableOfContentsViewModel TableOfContentsViewModel
		{
			get
			{
				if (fTableOfContentsViewModel == null)
				{
					var tableOfContents = IoC.Get<EPUBTableOfContentsViewModel>();
					tableOfContents.Init(Book);
					this.fTableOfContentsViewModel = tableOfContents;
				}

				return fTableOfContentsViewModel;
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (Browser != null)
			{
				Browser.ContextMenu -= OnShowContextMenu;
				Browser.PrintRequest -= OnPrintRequest;
				Browser.AcceleratorRequest -= OnAcceleratorRequest;
				Browser.ZoomChanged -= OnZoomChanged;
				Browser.SizeChanged -= OnSizeChanged;
			}

			FreeResources();
		}

		#endregion

		#region IBookViewer Members

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Get/Set the viewer mode to one of the options above.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public ViewerModeType ViewerMode
		{
			get { return ViewerModeType.None; }
			set {}
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Return the list of all highlights this viewer has created
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public IEnumerable<UIElement> Children
		{
			get { return fChildren; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Return the actual control element for drawing: used for printing
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public UIElement ContentElement
		{
			get
			{
				return Browser.ControlElement;
			}
		}

		public event EventHandler<SearchBookEventArgs> SearchBook;

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event to indicate if the viewer location has changed 
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public event LocationChangedHandler ViewerLocationChanged;

		/// --------------------------------------------------------------------------------
		/// <summary>
		/// Raised when the tools for the viewer have finished loading for the first time  
		/// </summary>
		/// --------------------------------------------------------------------------------
		public event RoutedEventHandler Loaded;

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event to indicate it's time to update the section/chapter navigation panel
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public event UpdateSectionNavigationHandler UpdateSectionNavigation;

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event to indicate the tools view mode has changed.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public event EventHandler ViewModeChanged;

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event to indicate a link has been clicked.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
#pragma warning disable 0067	// Warning: The event 'Bookshelf.Shell.ViewModels.EPUBBrowserViewModel.ActivateLink' is never used
		public event RoutedEventHandler VisualChildrenChanged;
		public event LinkEventHandler ActivateLink;
#pragma warning restore 0067

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Event to indicate the tooltip should be displayed
        /// </summary>
        /// -------------------------------------------------------------------------------------------
#pragma warning disable 0067	// Warning: The event 'Bookshelf.EPUBBrowserViewModel.ToolTipChanged' is never used
		public event ToolTipEventHandler ToolTipChanged;
#pragma warning restore 0067

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event to indicate the copy DRM state has changed
		/// </summary>
		/// -------------------------------------------------------------------------------------------
#pragma warning disable 0067	// Warning: The event 'Bookshelf.EPUBBrowserViewModel.CopyDRMStateChanged' is never used
		public event DRMStateChangedHandler CopyDRMStateChanged;
#pragma warning restore 0067

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Get the book location of the current position.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public BookLocation GetCurrentBookLocation()
		{
			return BookLocation.FromCFI(GetCurrentPositionCFI(), string.Empty);
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Goto book position specified by the specified location
		/// </summary>
		/// <param name="location">navigation point within book</param>
		/// -------------------------------------------------------------------------------------------
		public void GoToBookLocation(BookLocation location)
		{
			GoToBookLocation(location, true);
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Goto book position specified by the specified location
		/// </summary>
		/// <param name="location">navigation point within book</param>
		/// <param name="addToNavHistory">indicates if we should add this navigation point to history
		/// which is used by "back" and "forward" buttons</param>
		/// -------------------------------------------------------------------------------------------
		public void GoToBookLocation(BookLocation location, bool addToNavHistory)
		{
			if (location == null || !location.IsValid())
				return;

			if (location.IsRelative)
				DoGoToRelativeLocation(location);
			else
				DoGoToAbsoluteLocation(location);

			if (UpdateSectionNavigation != null)
				UpdateSectionNavigation(this, new SectionNavigationEventArgs(fPreviousSectionText,
					fNextSectionText));
		}

		/// ------------------------------------------------------------------------------------
		private void DoGoToRelativeLocation(BookLocation location)
		{
			if (!location.IsRelative)
				return;

			if (location == BookLocation.PreviousPage && fBookNav.HasPreviousPage)
			{
				var prevPageURL = fBookNav.PreviousPageURL(false);
				Browser.Navigate(prevPageURL);
			}
			else if (location == BookLocation.NextPage && fBookNav.HasNextPage)
			{
				var nextPageURL = fBookNav.NextPageURL(false);
				Browser.Navigate(nextPageURL);
			}
			else if (location == BookLocation.PreviousChapter ||
					 location == BookLocation.PreviousSection)
			{
				PrevSection();
			}
			else if (location == BookLocation.NextChapter ||
					 location == BookLocation.NextSection)
			{
				NextSection();
			}
		}

		/// ------------------------------------------------------------------------------------
		private void DoGoToAbsoluteLocation(BookLocation location)
		{
			if (location == null)
				return;

			if (!string.IsNullOrEmpty(location.SyncAdjustedCFI))
				GoToCFI(location.SyncAdjustedCFI);
			else if (!string.IsNullOrEmpty(location.CFI))
				GoToCFI(location.CFI);
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns a value indicating whether this navigator can go back.
		/// </summary>
		/// <returns>true if this navigator can go back; otherwise, false.</returns>
		/// -------------------------------------------------------------------------------------------
		public bool CanNavBackward()
		{
			return CanGoBack;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns a value indicating whether this navigator can go forward.
		/// </summary>
		/// <returns>true if this navigator can go back; otherwise, false.</returns>
		/// -------------------------------------------------------------------------------------------
		public bool CanNavForward()
		{
			return CanGoForward;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Navigate backwards through the item history by one item.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void NavBackward()
		{
			BrowseBack();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Navigate forwards through the item history by one item.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void NavForward()
		{
			BrowseForward();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Particular viewers may need to save some state between uses.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void SaveState(WViewerPrefs inPrefs, PersistState persistState)
		{
			var zoom = GetBookZoom();
			persistState.SetValue("BookZoom", zoom);

			persistState.SetValue("FastHighlights", IsFastHighlightActive());

			SaveBookmark();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// If the viewer has state information, it's restored here.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void RestoreState(WViewerPrefs inPrefs, PersistState persistState)
		{
			if (Browser != null)
			{
				var zoom = persistState.GetIntValue("BookZoom", 100);
				Browser.Zoom = zoom;
			}

			SetFastHighlightMode(persistState.GetBooleanValue("FastHighlights", false));
		}

	    /// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Copy the current selection to the clipboard.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void CopySelection()
		{
			if (Browser != null)
				Browser.Copy();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Select the entirety of the tools' content.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void SelectAll()
		{
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Clear any current selection.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void ClearSelection()
		{
            lock (fLock)
            {
                foreach(var bridge in fScriptBridgeList)
                {
                    bridge.ClearSelection();
                }
                
            }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Check to see if there is a current selection that can be saved as a highlight.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool HasSelection()
		{
			var hasSelection = false;
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    hasSelection |= bridge.HasSelection;
                }
            }
		    return hasSelection;
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns true if this viewer can create highlights.
		/// Note: if false, place holder highlights and delete operations are not permitted.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool AllowHighlights()
		{
			return true;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Create a highlight from the current selection
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void MakeHighlight()
		{
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    bridge.HighlightSelection(fBookHighlights);
                }
            }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Create a highlight from the current selection and immediately show the note dialog.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void MakeHighlightWithNote()
		{
			WEPUBHighlight hl = null;

            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    hl = bridge.HighlightSelection(fBookHighlights);
                    if (hl != null)
                    {
                        EditNote(hl);
                        return;
                    }
                }
            }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// This should be called by the main window every time a search has been executed
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void SetSearchResults(SearchResults results)
		{
			fSearchResults = results != null ? results.ToEPUBSearchResults(Book) : null;
			DoSetSearchResults(fSearchResults);
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// This should be called by the main window every time a search has been executed
		/// </summary>
		/// <remarks>SetSearchResults(results) does different things based on whether it is called for 
		/// fixed-layout or reflowable content.  So we hold onto the results, check the content, and
		/// then call DoSetSearchResults() to do the actual work.</remarks>
		/// -------------------------------------------------------------------------------------------
		private void DoSetSearchResults(WEPUBSearchResults inResults)
		{
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    bridge.ClearSearchHighlights();
                    bridge.HighlightTerms();
                    bridge.UpdatePageHighlights(fBookHighlights, inResults);
                }
            }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// This should be called by the main window every time a search results is going to be cleared
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void ClearSearchResults()
		{
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    bridge.ClearSearchHighlights();
                }
            }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// This method will prepare and display the print dialog (if it can). It's kind of
		/// hackish because it short-circuits the normal print capabilities provided by the 
		/// viewer base class.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void Print()
		{
			//	Must Dispatch to the UI Thread or else the Browser.LoadJavascript Call in Print Chooser Fails!
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				(System.Action)(() =>
			{
				if (Book.PrintDRMLimit == 0)
				{
					var msgbox = IoC.Get<MessageViewModel>();
					msgbox.DisplayName = Resources.PrintNotAllowedTitle;
					msgbox.Description = Resources.PrintNotAllowedMessage;
					msgbox.Instruction = string.Empty;
					msgbox.AcceptText = Resources.OK;
					msgbox.CancelText = string.Empty;
					msgbox.Image = fImageResource.WarningImage;
					msgbox.ImageAltText = Resources.WarningIcon;
					IoC.Get<IWindowManager>().ShowDialog(msgbox);
					return;
				}

				if (fScriptBridgeList != null)
				{
					var isFollowLayout = fBookNav.IsFixedLayout || fBookNav.IsFacingPages;
					var printChooserViewModel = IoC.Get<EPUBPrintChooserViewModel.Factory>()
						(isFollowLayout, Browser.Zoom);

					if (printChooserViewModel.BrowserViewModel.Init(fScriptBridgeList, Book, Browser.TargetUrl))
					{
						if (IoC.Get<IWindowManager>().ShowDialog(printChooserViewModel) == true)
						{
							printChooserViewModel.Print();
							printChooserViewModel.ReportPrintSuccess();
						}
					}
				}
			}));
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Make a book mark at current location
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void SaveBookmark()
		{
			if (Bookmark == null)
				return;

			SaveBookmark(GetCurrentPositionCFI());
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Make a user bookmark at the current location.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void MakeBookmark()
		{
			var bookmark = new WUserBookmark(Book.ISBN);
			var sectionDescription = Book.GetSection(Source.GetLeftPart(UriPartial.Authority) +
				Source.AbsolutePath).Description;
			var pageLabel = Book.GetPageLabelForCFI(GetCurrentPositionCFI());
			var text = sectionDescription + "\n p. " + pageLabel;
			bookmark.SetEpubLocation(GetCurrentPositionCFI(), text);
			bookmark.Save();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Go to the internal bookmark
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool GoToBookmark()
		{
			if (Bookmark == null || !Bookmark.IsValid)
				return false;

			GoToBookLocation(BookLocation.FromCFI(Bookmark.EpubCFI, string.Empty));
			return true;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Go to the specified bookmark.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void GoToBookmark(WUserBookmark inBookmark)
		{
			GoToBookLocation(BookLocation.FromBookmark(Book, inBookmark));
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Go to the book's title
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void GoToBookHome()
		{
			BookHome();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Tell any viewer that the size of the viewer control area has changed.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void SetViewerSize(double inWidth, double inHeight)
		{
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Attempt to focus on the wrapped browser control.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool Focus()
		{
			if (Browser == null)
				return false;

			Browser.Focus();
			return true;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Invalidate the viewer so that it will recalculate any artificial graphical elements.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void Invalidate()
		{
            // Make sure we don't have scripts loaded.
			// They may have been deleted by javascript on the previous page
		    lock (fLock)
		    {
		        foreach (var bridge in fScriptBridgeList)
		        {
		            bridge.UnloadScripts();
		        }

		        fScriptBridgeList.Clear();
		    }

		    BrowserRefresh();
		}
		#endregion

		#region ITextToSpeech Members
		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns true if the tools can be paused or resumed.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool CanPlayPauseSpeak()
		{
			if (fTextToSpeech == null)
				return false;
			return fTextToSpeech.CanPauseResume || !fTextToSpeech.IsSpeaking;
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns true is speaking can be stopped.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool CanStopSpeak()
		{
			if (fTextToSpeech == null)
				return false;
			return fTextToSpeech.IsPaused || fTextToSpeech.IsSpeaking;
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Toggle speaking mode of the tools between play and pause.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void PlayPauseSpeak()
		{
			if (fTextToSpeech == null)
				return;

			if (fTextToSpeech.CanPauseResume)
			{
				fTextToSpeech.PauseResume();
			}
			else if (fScriptBridgeList != null)
			{
				var speechText = string.Empty;
                lock (fLock)
                {
                    foreach (var bridge in fScriptBridgeList)
                    {
                        speechText += bridge.GetSpeechText();
                    }
                }

			    fTextToSpeech.Speak(speechText);
			}
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Stop texting speaking for the tools.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void StopSpeak()
		{
			if (fTextToSpeech == null)
				return;

			fTextToSpeech.Stop();
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns true if the tools are presently speaking.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool IsSpeaking()
		{
			if (fTextToSpeech == null)
				return false;

			return fTextToSpeech.IsSpeaking;
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns true if the tools are presently paused from speaking.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool IsPaused()
		{
			if (fTextToSpeech == null)
				return false;

			return fTextToSpeech.IsPaused;
		}
		#endregion

		#region ITextToSpeech events
		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Event to notify of speaking status has changed.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public event EventHandler<EventArgs> IsSpeakingChanged;

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// SpeakingChanged event relay
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// -------------------------------------------------------------------------------------------
		private void OnIsSpeakingChanged(object sender, EventArgs e)
		{
			if (IsSpeakingChanged != null)
				IsSpeakingChanged(sender, e);
		}
		#endregion

		#region IZoom Members

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Property to indicate whether I support a text size change operation
		/// </summary>
		/// <returns>True if the text can be increased in size, false otherwise</returns>
		/// -------------------------------------------------------------------------------------------
		public bool CanIncreaseTextSize()
		{
			return CanZoomIn;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Property to indicate whether I support a text size change operation
		/// </summary>
		/// <returns>True if the text can be decreased in size, false otherwise</returns>
		/// -------------------------------------------------------------------------------------------
		public bool CanDecreaseTextSize()
		{
			return CanZoomOut;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Increase the magnification for text to the next level. This may be done by showing a 
		/// larger point size font, zooming into an image, or even loading larger text files from
		/// a plug-in service.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void IncreaseTextSize()
		{
			ZoomIn();
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Decrease the magnification for text to the next level. This may be done by showing a 
		/// smaller point size font, zooming out from an image, or even loading smaller text files from
		/// a plug-in service.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void DecreaseTextSize()
		{
			ZoomOut();
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Chooses a logical size so that the book is completely in view. The current UI state
		/// is observed.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void ZoomToFit()
		{
			var viewerWidth = Browser.ControlElement.RenderSize.Width;
			var viewerHeight = Browser.ControlElement.RenderSize.Height;
			var origWidth = 0;
			var origHeight = 0;
			var otherOrigWidth = 0;
			var otherOrigHeight = 0;
			var zoom = 100;

			if (IsFixedLayout)
			{
				var path = WEPUBBook.PathForURL(fBookNav.FirstPage.Url);
				Book.ViewportForPath(path, ref origWidth, ref origHeight);

				if (fBookNav.SecondPage != null)
				{
					path = WEPUBBook.PathForURL(fBookNav.SecondPage.Url);
					Book.ViewportForPath(path, ref otherOrigWidth, ref otherOrigHeight);
				}
			}

			if ((origWidth > 0) || (otherOrigWidth > 0))
				zoom = (int)((viewerWidth * 100) / (origWidth + otherOrigWidth));

			Browser.Zoom = zoom;
		}
		#endregion

		#region IImageViewerZoom, IImageViewerPan Members

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get or set whether or not the viewer is a state to allow panning operations
		/// (e.g. via dragging, swipe gestures).
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public bool IsInPanMode
		{
			get { return Browser.PanMode; }
			set
			{
				if (Browser.PanMode != value)
				{
					Browser.PanMode = value;
					NotifyIsInPanModeChangedChanged(this, EventArgs.Empty);
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Fires when the value of IsInPanMode changes.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public event EventHandler<EventArgs> IsInPanModeChanged;

		/// ------------------------------------------------------------------------------------
		private void NotifyIsInPanModeChangedChanged(object sender, EventArgs e)
		{
			if (IsInPanModeChanged != null)
				IsInPanModeChanged(sender, e);
		}

		#endregion

		#region IOutlineControl Members

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Property indicating whether or not the outline is showing.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool ShowOutline
		{
			get { return false; }
			set {}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Indicatesa whether this viewer has the capability of showing page numbers (i.e. the
		/// setting makes sense for this viewer)
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool CanShowPageNumbers()
		{
			return Book.HasPageNumbers;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Indicates whether or not the oulline should display page numbers instead of chapter
		/// names.
		/// When this value is set, the tools should either fire the TocChanged event with TocItems
		/// having the CurrentSelection property set to true or call SetLocationInTOC.
		/// This allows the outline view to scroll to the inputted location.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool ShowPageNumbers
		{
			get { return false; }
			set {}
		}
		#endregion

		#region INavigationControl Members

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns true if the tools have a previous section to go to.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool HasPreviousSection
		{
			get { return fBookNav != null && fBookNav.HasPreviousSection; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Go to the previous section in the tools.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void PrevSection()
		{
			if (!HasPreviousSection || Browser == null)
				return;

			var uri = fBookNav.PreviousSectionURL(false);

			if (string.IsNullOrEmpty(uri))
				return;

			Browser.Navigate(uri);
		}


		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns true if the tools has a next section to go to.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool HasNextSection
		{
			get { return fBookNav != null && fBookNav.HasNextSection; }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Go to the next section in the tools.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void NextSection()
		{
			if (!HasNextSection || Browser == null)
				return;

			var uri = fBookNav.NextSectionURL(false);

			if (string.IsNullOrEmpty(uri))
				return;

			Browser.Navigate(uri);
		}
		#endregion

		#region Commands

		private RelayCommand fBookHomeCommand;

		public ICommand BookHomeCommand
		{
			get
			{
				return fBookHomeCommand ?? (fBookHomeCommand = new RelayCommand(param =>
				{
					BookHome();
				}));
			}
		}

		#endregion
		#region Private methods

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Initialize browser viewer
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void Init(WEPUBBook book)
		{
			if (Book != null)
				return;

			fBookNav.Reset(book);
			Title = Book.Title;
			Bookmark = new WBookmark(Book.ISBN);
			fBookHighlights = new WEPUBBookHighlights(Book);
			fBookHighlights.HighlightsChanged += OnHighlightsChanged;
			fBookScores = new Dictionary<Guid, WEPUBBookScore>();
			fPreviousSectionText = book.HasFixedLayoutContent ?
				Resources.PreviousPage : Resources.PreviousChapter;

			fNextSectionText = book.HasFixedLayoutContent ?
				Resources.NextPage : Resources.NextChapter;
		}

		private void OnGotScores(string inJavascript, string inXPath, Guid inGUID)
		{
			if (Browser != null)
				Browser.EvalScript(inJavascript, inXPath);
			
			fBookScores[inGUID].GotScores -= OnGotScores;
			fBookScores.Remove(inGUID);
		}

		public void OnSearchBook()
		{
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    bridge.ClearSearchHighlights();
                    bridge.HighlightTerms();
                }
            }
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Go to the book's location specified by the inputted CFI.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void GoToCFI(string cfiPath)
		{
			if (Browser == null)
				return;

			cfiPath = Book.CheckCFIAssertions(cfiPath);

			// The resolution of the CFI was unsuccessful, send the reader to the first chapter.
			if (string.IsNullOrWhiteSpace(cfiPath))
			{
				BookHome();
				return;
			}

			var url = Book.CreateURLForCFIInBook(cfiPath);
			var newUri = new Uri(url);
			
			if (!WEPUBBook.IsFixedLayoutURL(url) &&
				newUri.AbsolutePath.Equals(Browser.Source.AbsolutePath))
			{
				UpdateScrollPosition(url);
			}
			else
			{
				Browser.Navigate(url);
			}
		}

		/// ------------------------------------------------------------------------------------
		private void BookHome()
		{
			var toc = TableOfContentsViewModel;

			if (toc.RootItems.Count <= 0)
				return;

			var titlePage = toc.RootItems[0] as TableOfContentsItemViewModel;

			if (titlePage != null && titlePage.Location.IsValid())
				GoToBookLocation(titlePage.Location);
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns whether or not the selection can be copied to the clipboard
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool CanCopySelection()
		{
			return CanMakeHighlight() && Book.CopyDRMLimit != 0;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Returns whether or not the selection can be created into a highlight
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public bool CanMakeHighlight()
		{
			return HasSelection() && !string.IsNullOrWhiteSpace(Book.URL);
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Show a dialog that prompts the user to enter a page number. 
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void GoToPage()
		{
			//	Must Dispatch to the UI Thread or else the Browser.LoadJavascript Call Fails!
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				(System.Action)(() =>
				{
					var viewModel = IoC.Get<GoToPageViewModel>();
					var result = IoC.Get<IWindowManager>().ShowDialog(viewModel);
					if (result == true && !string.IsNullOrWhiteSpace(viewModel.PageValue))
						GoToPage(viewModel.PageValue);
				}));
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Go to the specified page number. 
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void GoToPage(string page)
		{
			if (string.IsNullOrWhiteSpace(page))
				return;

			var url = Book.URLForPrintedPageNumber(page);

			if (Browser != null && !string.IsNullOrEmpty(url))
				Browser.Navigate(url);
		}
		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Get the CFI for the very top of the currently displayed browser tools
		/// including the CFI for our local path
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public string GetCurrentPositionCFI()
		{
            var path = string.Empty;

			if (!fBookNav.IsFixedLayout)
            {
                var cfi = fMainScriptBridge.GetCFIForCurrentScrollPosition();
                path = GetFullCFIForSection(fMainScriptBridge.CurrentSection, cfi);
            }
			else
			{
                var cfi = fFirstFrameScriptBridge.GetCFIForCurrentScrollPosition();
                path = GetFullCFIForSection(fFirstFrameScriptBridge.CurrentSection, cfi);
			}

			return path;
		}

		/// <summary>
		/// Get the current zoom of the book browser.
		/// </summary>
		/// <returns>The zoom percentage</returns>
		public int GetBookZoom()
		{
			if (Browser == null)
				return 100;

			return Browser.Zoom;
		}

		/// <summary>
		/// Remember the current position and size before a resize starts.
		/// </summary>
		public void OnBeforeResize(double width, double height)
		{
			fResizeData.CFI = GetCurrentPositionCFI();
			fResizeData.Width = width;
			fResizeData.Height = height;
		}

		/// <summary>
		/// While resizing, keep the remembered position in view when the size has changed.
		/// </summary>
		public void OnResizing(double width, double height)
		{
			if (!string.IsNullOrWhiteSpace(fResizeData.CFI) && fResizeData.HasSizeChanged(width, height))
			{
				fResizeData.Width = width;
				fResizeData.Height = height;
				GoToCFI(fResizeData.CFI);
			}
		}

		public void OnResized(double width, double height)
		{
			if (!string.IsNullOrWhiteSpace(fResizeData.CFI) && fResizeData.HasSizeChanged(width, height))
			{
				fResizeData.Width = width;
				fResizeData.Height = height;
				GoToCFI(fResizeData.CFI);
			}

			fResizeData.Height = 0;
			fResizeData.Width = 0;
			fResizeData.CFI = string.Empty;
		}

		public void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
		}


		/// <summary>
		/// If supported by the viewer, GoToAnnotation makes the viewer navigate to the entity
		/// at which the annotation is attached.
		/// </summary>
		/// <param name="a">
		///		The annotation to navigate to.
		///		Expects the WAnnotation object to have the bookmarkCFI property populated.
		///	</param>
		public void GoToAnnotation(WAnnotation a)
		{
			string cfiPath = a.BookmarkCFI;
			if (!string.IsNullOrWhiteSpace(cfiPath) && Browser != null)
			{
				GoToCFI(cfiPath);
			}
		}

		/// <summary>
		/// Edit the note associated with the specified highlight.
		/// </summary>
		/// <param name="hl">Highlight</param>
		public void EditNote(WEPUBHighlight hl)
		{
			var annotation = hl.ToAnnotation();
			if (annotation != null)
			{
				//	A subscribed Annotation w/o a note is useless. If the user elects to view
				//  the note, we don't need to put up a dialog when nothing happens...
				if (annotation.IsSubscribed && !annotation.HasNote)
					return;

				fEventAggregator.Publish(new ShowNoteEvent(annotation));
			}
		}

		public void CopyHighlight(WEPUBHighlight hl)
		{
			try
			{
				using (WAnnotationToRTF conv = new WAnnotationToRTF())
				{
					conv.AddAnnotation(hl.ToAnnotation());
					if (conv.Empty())
						return;

					Clipboard.SetDataObject(conv.GetDataObject(), true);
				}
			}
			catch (Exception ex)
			{
				fLog.Error(ex);
			}
		}

		public void ExportHighlight(WEPUBHighlight hl)
		{
			try
			{
				using (WAnnotationToRTF conv = new WAnnotationToRTF())
				{
					conv.AddAnnotation(hl.ToAnnotation());
					if (conv.Empty())
						return;

					conv.ExportToFile();
				}
			}
			catch (Exception ex)
			{
				fLog.Error(ex);
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Return the page breaks for the specified section 
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public string GetPageBreaksForSection(WEPUBSpineItem inSection)
		{
			return Book.PageBreaksJSONForSpineNode(inSection);
		}

		public void GetScores(string inJSON, string inXPath)
		{
			if (Book != null)
			{
				Guid guid = Guid.NewGuid();
				var bookScore = new WEPUBBookScore(Book.ISBN, inXPath, guid);
				bookScore.GotScores += OnGotScores;
				fBookScores.Add(guid, bookScore);
				bookScore.GetScores(inJSON);
			}
		}

		public void ReportScores(string inJSON)
		{
			if (Book != null)
			{
				var bookScore = new WEPUBBookScore(Book.ISBN);
				bookScore.ReportScores(inJSON);
			}
		}

		private void OnHighlightsChanged(object sender, EventArgs e)
		{
			SetSearchResults(SearchResults.FromEPUBSearchResults(TableOfContentsViewModel.EPUBBookSearchResults));
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    bridge.UpdatePageHighlights(fBookHighlights, fSearchResults);
                }
            }
		}
		#endregion

		#region Browser Events
		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Called to set up script handling when the browser has been set (at initialization)
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		protected override void OnBrowserSet()
		{
			base.OnBrowserSet();

            try
            {
                if (Book.HasReflowableContent)
                {
                    fMainScriptBridge = EPUBScriptBridge.CreateScriptBridge(Browser, string.Empty, this, fLog, fEventAggregator);
                    fMainScriptBridge.HasSelectionChanged += OnSelectionChanged;
                    fMainScriptBridge.MakeFastHighlight += OnMakeFastHighlight;
                    lock(fLock)
                        fScriptBridgeList.Add(fMainScriptBridge);
                }

                if (Book.HasFixedLayoutContent)
                {
                    fFirstFrameScriptBridge = EPUBScriptBridge.CreateScriptBridge(Browser, kEpubFrame1FrameName, this, fLog, fEventAggregator);
                    fSecondFrameScriptBridge = EPUBScriptBridge.CreateScriptBridge(Browser, kEpubFrame2FrameName, this, fLog, fEventAggregator);
                    fFirstFrameScriptBridge.HasSelectionChanged += OnSelectionChanged;
                    fFirstFrameScriptBridge.MakeFastHighlight += OnMakeFastHighlight;
                    fSecondFrameScriptBridge.HasSelectionChanged += OnSelectionChanged;
                    fSecondFrameScriptBridge.MakeFastHighlight += OnMakeFastHighlight;
                    lock (fLock)
                    {
                        fScriptBridgeList.Add(fFirstFrameScriptBridge);
                        fScriptBridgeList.Add(fSecondFrameScriptBridge);
                    }
                }

                Browser.ContextMenu += OnShowContextMenu;
                Browser.PrintRequest += OnPrintRequest;
                Browser.AcceleratorRequest += OnAcceleratorRequest;
                Browser.ZoomChanged += OnZoomChanged;
                Browser.SizeChanged += OnSizeChanged;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Error in OnBrowserSet: {0}", ex.Message));
            }
		}

		private void OnSelectionChanged(object sender, EventArgs e)
		{
			var bridge = sender as EPUBScriptBridge;
			if (bridge == null)
				return;

            lock (fLock)
            {
                foreach (var scriptBridge in fScriptBridgeList)
                {
                    if (scriptBridge.GetHashCode() != bridge.GetHashCode() && scriptBridge.HasSelection)
                    {
                        scriptBridge.ClearSelection();
                    }
                }
            }
		}

		private void OnMakeFastHighlight(object sender, EventArgs e)
		{
			var bridge = sender as EPUBScriptBridge;
			if (bridge == null)
				return;

			bridge.HighlightSelection(fBookHighlights);
		}

		private void OnPrintRequest(object sender, EventArgs e)
		{
			Print();
		}

		private void OnZoomChanged(object sender, EventArgs e)
		{
		}

		private void OnAcceleratorRequest(object sender, KeyboardHookEventArgs e)
		{
			if (e.Key == Key.N)
				MakeHighlightWithNote();

			if (e.Key == Key.OemPlus)
			{
				if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) &&
					CanZoomIn)
				{
					ZoomIn();
				}
			}

			if (e.Key == Key.OemMinus)
			{
				if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) &&
					CanZoomOut)
				{
					ZoomOut();
				}
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Notify scripts we will be navigating to prepare the book for the new page.
		/// Adjust the new destination page to take Fixed Layout into consideration.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// -------------------------------------------------------------------------------------------
		protected override void PageRequest(object sender, PageRequestEventArgs e)
		{
			base.PageRequest(sender, e);

			if (e.Cancel)
				return;

			StopSpeak();

			var destPage = e.Uri.AbsoluteUri;

			// We really don't care about javascript:void but this gets our code off to a good start
			if (string.IsNullOrEmpty(destPage) || destPage.StartsWith("javascript", StringComparison.InvariantCultureIgnoreCase))
				return;

			if (fBookNav.RedirectURL(ref destPage) && e.IsNavigation)
			{
				e.Cancel = true;
				Browser.Navigate(destPage);
			}
			else if (!WEPUBBook.IsEPUBURL(destPage) && e.IsNavigation)
			{
				e.Cancel = true;
				fEventAggregator.Publish(new ActivateLinkEvent(destPage));
			}
			else if (e.IsNavigation)
			{
                lock (fLock)
                {
                    foreach (var bridge in fScriptBridgeList)
                    {
                        bridge.UnloadScripts();
                    }

                    fScriptBridgeList.Clear();
                }
			}

			e.Book = Book;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Reload all scripts.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		protected override void PageReady()
		{
			if (Browser == null)
				return;

			// Normally the current page is already loaded ahead of Browser_PageRequest.
			// But sometimes it might not be. We'll make one final check.
			if (fBookNav != null)
			{
				fBookNav.CurrentURL = Browser.TargetUrl;

				if (fBookNav.IsFixedLayout)
				{
                    lock (fLock)
					    fScriptBridgeList.Add(fFirstFrameScriptBridge);
					fFirstFrameScriptBridge.CurrentSection = fBookNav.FirstPage;
					fFirstFrameScriptBridge.DisableInsertionPoint();

					if (fBookNav.IsFacingPages)
					{
                        lock (fLock)
						    fScriptBridgeList.Add(fSecondFrameScriptBridge);
						fSecondFrameScriptBridge.CurrentSection = fBookNav.SecondPage;
						fSecondFrameScriptBridge.DisableInsertionPoint();
					}
				}
				else
				{
					IsInPanMode = false;
					WEPUBSpineItem item = null;
					string url = Browser.TargetUrl;
					if (!string.IsNullOrEmpty(url))
					{
						item = Book.GetSection(url);
						if (item == null)
						{
							var uri = new Uri(url);
							if (!string.IsNullOrEmpty(uri.Fragment))
							{
								string noFragment = uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.Length - uri.Fragment.Length);
								item = Book.GetSection(noFragment);
							}
						}
					}
                    lock (fLock)
					    fScriptBridgeList.Add(fMainScriptBridge);
					fMainScriptBridge.CurrentSection = item;
				}

				NotifyOfPropertyChange(() => HasPreviousSection);
				NotifyOfPropertyChange(() => HasNextSection);
				CommandManager.InvalidateRequerySuggested();
			}

			if (string.IsNullOrEmpty(Title))
				Title = Browser.DocumentTitle;

			if (fBookNav.IsFixedLayout)
			{
				fFirstFrameScriptBridge.LoadScripts(() =>
					{
						fFirstFrameScriptBridge.UpdatePageHighlights(fBookHighlights, fSearchResults);
						fFirstFrameScriptBridge.SetFastHighlightMode(IsFastHighlightActive());

						// Update the state of the screen reader on the page.
						fEventAggregator.Publish(new ScreenReaderStatusRequestEvent());
				    });

				if (fBookNav.IsFacingPages)
				{
					fSecondFrameScriptBridge.LoadScripts(() =>
					{
						UpdateScrollPosition(Browser.TargetUrl);
						fSecondFrameScriptBridge.UpdatePageHighlights(fBookHighlights, fSearchResults);
						fSecondFrameScriptBridge.SetFastHighlightMode(IsFastHighlightActive());

						// Update the state of the screen reader on the page.
						fEventAggregator.Publish(new ScreenReaderStatusRequestEvent());
					});
				}
			}
			else
			{
				fMainScriptBridge.LoadScripts(() =>
				{
					UpdateScrollPosition(Browser.TargetUrl);
					fMainScriptBridge.UpdatePageHighlights(fBookHighlights, fSearchResults);
					fMainScriptBridge.SetFastHighlightMode(IsFastHighlightActive());

					// Update the state of the screen reader on the page.
					fEventAggregator.Publish(new ScreenReaderStatusRequestEvent());
				});
			}

			SyncTableOfContentsToCFI(fBookNav.FirstPage.CFI);
			if (Loaded != null)
				Loaded(this, new RoutedEventArgs());
		}
		
		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Get the complete CFI for the specified section and partial
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private string GetFullCFIForSection(WEPUBSpineItem inSection, string partialCFI)
		{
			if (inSection != null)
			{
				if (!string.IsNullOrWhiteSpace(partialCFI))
					return string.Format("{0}!{1}", inSection.CFI, partialCFI);

				return inSection.CFI;
			}

			return string.Empty;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// If the TOC viewer is listening, sync the nav point to the specified CFI.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		public void SyncTableOfContentsToCFI(string cfi)
		{
			if (string.IsNullOrWhiteSpace(cfi))
				return;

			if (ViewerLocationChanged != null)
				ViewerLocationChanged(this, BookLocation.FromCFI(cfi, string.Empty));

			SaveBookmark(cfi);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Save the bookmark.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private void SaveBookmark(string cfi)
		{
			if (Bookmark == null)
				return;

			Bookmark.EpubCFI = cfi;
		}
		#endregion

		#region Cleanup

		public override void FreeResources()
		{
			if (fBookHighlights != null)
			{
				fBookHighlights.HighlightsChanged -= OnHighlightsChanged;
				fBookHighlights = null;
			}

            if (fBookScores != null)
            {
                foreach (var entry in fBookScores)
                {
                    entry.Value.GotScores -= OnGotScores;
                }

                fBookScores.Clear();
            }

			if (fTextToSpeech != null)
			{
				fTextToSpeech.IsSpeakingChanged -= OnIsSpeakingChanged;
				fTextToSpeech.Dispose();
				fTextToSpeech = null;
			}

            if (fBookHomeCommand != null)
            {
                fBookHomeCommand.Dispose();
                fBookHomeCommand = null;
            }

		    lock (fLock)
		    {
		        foreach (var bridge in fScriptBridgeList)
		        {
		            bridge.UnloadScripts();
		        }
		    }

		    if (fTableOfContentsViewModel != null)
			{
				fTableOfContentsViewModel.FreeResources();
				fTableOfContentsViewModel = null;
			}

			base.FreeResources();
		}

		#endregion

		
		#region Private methods

		/// <summary>
		/// A context menu is requested to be shown.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnShowContextMenu(object sender, ContextMenuEventArgs e)
		{
			var menu = new ContextMenu();
			var guid = String.Empty;
		    lock (fLock)
		    {
		        foreach (var bridge in fScriptBridgeList)
		        {
		            guid = bridge.HighlightGuidForNode(e.X, e.Y);
		            if (!string.IsNullOrEmpty(guid))
		                break;
		        }
		    }

		    var isPointInSelectedText = false;
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    isPointInSelectedText |= bridge.IsPointInHighlightableSelectedText(e.X, e.Y);
                }
            }

		    if (CanMakeHighlight() && isPointInSelectedText)
			{
				menu.Items.Add(CreateMenuItem(Resources.MakeHighlight, o => MakeHighlight()));
				menu.Items.Add(CreateMenuItem(Resources.MakeHighlightWithNote, o => MakeHighlightWithNote()));

				var searchMenuItem = CreateSearchMenuItem();
				var showCopy = CanCopySelection();

                if (showCopy || searchMenuItem != null)
					menu.Items.Add(new Separator());

				if (showCopy)
					menu.Items.Add(CreateMenuItem(Resources.Copy, o => CopySelection()));

				if (searchMenuItem != null)
					menu.Items.Add(searchMenuItem);
			}
			else if (!string.IsNullOrEmpty(guid))
			{
				var hl = WEPUBHighlight.FindHighlightWithGUID(guid);
				var annotation = hl.ToAnnotation();

				if (annotation.HasNote)
				{
					if (annotation.IsSubscribed)
						menu.Items.Add(CreateHighlightMenuItem(Resources.ViewNote, EditNote, hl));
					else
						menu.Items.Add(CreateHighlightMenuItem(Resources.EditNote, EditNote, hl));
				}
				else if (!annotation.IsSubscribed)
					menu.Items.Add(CreateHighlightMenuItem(Resources.AddNoteToHighlight, EditNote, hl));

				// Only allow highlight copying if we are not restricted at
				// all by DRM.
				if (Book.CopyDRMLimit != 0)
				{
					if (annotation.HasNote)
					{
						menu.Items.Add(CreateHighlightMenuItem(
							Resources.CopyHighlightWithNote, CopyHighlight, hl));
						menu.Items.Add(CreateHighlightMenuItem(
							Resources.ExportHighlightWithNote, ExportHighlight, hl));
					}
					else
					{
						menu.Items.Add(CreateHighlightMenuItem(Resources.CopyHighlight, CopyHighlight, hl));
						menu.Items.Add(CreateHighlightMenuItem(Resources.ExportThisHighlight, ExportHighlight, hl));
					}
				}

				if (!annotation.IsSubscribed)
				{
					if (annotation.HasNote)
						menu.Items.Add(CreateHighlightMenuItem(Resources.RemoveHighlightAndNote, RemoveHighlight, hl));
					else
						menu.Items.Add(CreateHighlightMenuItem(Resources.RemoveHighlight, RemoveHighlight, hl));
				}

				menu.Items.Add(new Separator());

				if (!annotation.IsSubscribed)
				{
					MenuItem markerListMenu = new MenuItem();
					markerListMenu.Header = Resources.ChangeToHighlighter;
					foreach (WEPUBMarker other in WEPUBMarker.Markers)
					{
						markerListMenu.Items.Add(CreateChangeMarkerMenuItem(hl, other));
					}
					if (markerListMenu.Items.Count > 0)
						menu.Items.Add(markerListMenu);
				}

				var marker = annotation.Marker;

				menu.Items.Add(CreateHighlightMenuItem(string.Format(Resources.HideHighlighter, marker.Label),
					HideHighlighter, hl));
			}

            string cfi = string.Empty;
            string path = string.Empty;
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    cfi = bridge.GetCFIForPoint(e.X, e.Y);
                    if (!string.IsNullOrEmpty(cfi))
                    {
                        path = GetFullCFIForSection(bridge.CurrentSection, cfi);
                        break;
                    }
                }
            }

			if (!string.IsNullOrWhiteSpace(path))
			{
				if (menu.Items.Count > 0)
					menu.Items.Add(new Separator());

				menu.Items.Add(CreateGoToLinkMenuItem(Resources.CopyLink,
					CopyLink, path));
			}

			if (IsFixedLayout)
			{
				menu.Items.Add(new Separator());

				if (IsInPanMode)
					menu.Items.Add(CreateMenuItem(Resources.ExitPanMode, o => SelectMode()));
				else
					menu.Items.Add(CreateMenuItem(Resources.EnterPanMode, o => PanMode()));
			}

			if (menu.Items.Count != 0)
			{
				menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
				menu.IsOpen = true;
			}

			e.Handled = true;
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Create a single menu item.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private static MenuItem CreateMenuItem(string header, Action<object> action)
		{
			var command = new RelayCommand(action);

			return new MenuItem
			{
				Header = header,
				Command = command
			};
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Create a single "highlight related" menu item.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private static MenuItem CreateHighlightMenuItem(string header, Action<WEPUBHighlight> action,
			WEPUBHighlight hl)
		{
			var command = new RelayCommand<WEPUBHighlight>(action);

			return new MenuItem
			{
				Header = header,
				Command = command,
				CommandParameter = hl,
			};
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Create a single "go to link" menu item.
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private static MenuItem CreateGoToLinkMenuItem(string header, Action<string> action, string cfi)
		{
			var command = new RelayCommand<string>(action);

			return new MenuItem
			{
				Header = header,
				Command = command,
				CommandParameter = cfi
			};
		}

		private static MenuItem CreateChangeMarkerMenuItem(WEPUBHighlight highlight, WEPUBMarker marker)
		{
			var command = new RelayCommand<ChangeMarkerArgs>(ChangeMarker);
			ChangeMarkerArgs args = new ChangeMarkerArgs(highlight, marker);
			MenuItem markerMenu = new MenuItem
			{
				Header = marker.Name,
				Command = command,
				CommandParameter = args
			};
			using (WMarker m = WMarker.GetMarkerForGuid(marker.Guid))
			{
				if (!string.IsNullOrWhiteSpace(m.Guid))
				{
					var isCurrentMarker = m.Guid.Equals(highlight.Marker.Guid);
					Bitmap bmp = m.GetColorBox(16, 0, 0, isCurrentMarker) as Bitmap;
					if (bmp != null)
					{
						var source = ImageConvert.BitmapToBitmapSource(bmp);
						if (source != null)
						{
							var image = new Image();
							image.Source = source;
							markerMenu.Icon = image;
						}
					}
				}
			}

			return markerMenu;
		}

		/// <summary>
		/// Create the search menu item for the right-click context menu.
		/// </summary>
		/// <returns>Menu item a conatining string representing the search phrase.</returns>
		private MenuItem CreateSearchMenuItem()
		{
			//	A submenu contains terms that can be searched using a term source. ("Dictionaries")
			//  The Search term sources are stored in their own database and continue to use the
			//  legacy pageId mechanism to identify themselves.

			var command = new RelayCommand<SearchBookEventArgs>(Search);
			var terms = GetTermsFromSelection();

			if (string.IsNullOrWhiteSpace(terms.Smart))
				return null;
            
			var selection = string.Format(Resources.SearchFor, terms.Smart);

			//	If there's a space in the selection, wrap the selection with '"'
			if (terms.Smart.Contains(" "))
				terms.Smart = string.Format("\"{0}\"", terms.Smart);

			var parent = new MenuItem()
				{
					Header = selection,
				};

			//	First item is only this book.
			parent.Items.Add(
				new MenuItem
				{
					Header = this.Title,
					Icon = new Image
					{
						Source = fImageResource.GetImage(NavTreeIcon.eBook, IconSize.Small),
						Width = 16,
						Height = 16
					},
					Command = command,
					CommandParameter = new SearchBookEventArgs(Book.URL, terms)
				});

			//	Add all the defined dictionaries...
			var references = WTermsManager.GetDefinedDictionaries();
			if (references.Count > 0)
			{
				parent.Items.Add(new Separator());

				// dictionaries: if there's more than one, show a submenu
				foreach (WReferenceInfo reference in references)
				{
					var name = reference.Title;
					var icon = new Image
						{
							Source = fImageResource.GetIconForKind(reference.Kind, IconSize.Small),
							Width = 16,
							Height = 16
						};
					var evtArgs = new SearchBookEventArgs(reference.URI, terms);
					parent.Items.Add(new MenuItem
					{
						Header = name,
						Icon = icon,
						Command = command,
						CommandParameter = evtArgs
					});
				}
			}

			return parent;
		}


		/// <summary>
		/// Get terms from current selection
		/// </summary>
		/// <returns>The terms.</returns>
		private WSearchTerms GetTermsFromSelection()
		{
			var selectionText = string.Empty;
			lock (fLock)
			{
				foreach (var bridge in fScriptBridgeList)
				{
					selectionText += bridge.SelectedText; 
				}
			}

			return WSearchTerms.TermsFromString(selectionText, 3);
		}

		/// <summary>
		/// Update the scroll position in the browser after a load and a resize operation.
		/// </summary>
		/// <param name="uri">URL.</param>
		private void UpdateScrollPosition(string uri)
		{
			Execute.OnUIThread(() =>
			{
				if (!string.IsNullOrEmpty(uri))
				{
					string cfi = WEPUBBook.FindCFIPathInURI(uri);
					if (!string.IsNullOrWhiteSpace(cfi))
					{
						lock (fLock)
						{
							foreach (var bridge in fScriptBridgeList)
							{
								bridge.ScrollToCFI(cfi);
							}
						}
					}
				}
			});
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Remove the specified highlight.
		/// </summary>
		/// <param name="hl">Highlight to be removed</param>
		/// -------------------------------------------------------------------------------------------
		private void RemoveHighlight(WEPUBHighlight hl)
		{
			if (hl.ToAnnotation().HasNote)
			{
				//	Must Dispatch to the UI Thread - Caliburn Dialogs must be invoked
				//  from the UI Thread.
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
					(Action<WEPUBHighlight>)((param) =>
					{
						var msgbox = IoC.Get<MessageViewModel>();
						msgbox.DisplayName = Resources.DeleteHighlightTitle;
						msgbox.Description = Resources.DeleteHighlightMessage;
						msgbox.Instruction = string.Empty;
						msgbox.AcceptText = Resources.OK;
						msgbox.CancelText = Resources.Cancel;
						msgbox.Image = fImageResource.SystemIconsQuestion;
						msgbox.ImageAltText = Resources.QuestionIcon;
						if (IoC.Get<IWindowManager>().ShowDialog(msgbox) == true)
							param.DeleteHighlight();
					}), hl);
			}
			else
			{
				hl.DeleteHighlight();
			}
		}

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Hide the coresponding highlighter.
		/// </summary>
		/// <param name="hl">Highlight whose highlighter is hidden</param>
		/// -------------------------------------------------------------------------------------------
		private static void HideHighlighter(WEPUBHighlight hl)
		{
			var marker = hl.ToAnnotation().Marker;
			if (null != marker)
				marker.Visible = false;
		}

		/// <summary>
		/// Enable pan mode for fixed-layout books.
		/// </summary>
		private void PanMode()
		{
			IsInPanMode = true;
		}

		/// <summary>
		/// Enable select mode for fixed-layout books.
		/// </summary>
		private void SelectMode()
		{	
			IsInPanMode = false;
		}

		/// <summary>
		/// Copy a link to this specified location
		/// </summary>
		/// <param name="cfi">a cfi</param>
		private void CopyLink(string cfi)
		{
			try
			{
				var link = new WVBKLinkConstructor(Book.URL);
				var dataObject = new DataObject();

				dataObject.SetData(DataFormats.Text, link.CreateCFILink(cfi));

				Clipboard.SetDataObject(dataObject, true);
			}
			catch (Exception ex)
			{
				fLog.Error(ex);
			}
		}

		private static void ChangeMarker(ChangeMarkerArgs args)
		{
			args.Highlight.Marker = args.Marker;
		}

		/// <summary>
		/// Publish a message to search in the current view-model's context. 
		/// </summary>
		/// <param name="args">Arguments</param>
		private void Search(SearchBookEventArgs args)
		{
			if (SearchBook != null)
				SearchBook(this, args);
		}

		/// <summary>
		/// Whether fast highlight can be toggled.
		/// </summary>
		/// <returns></returns>
		public bool IsFastHighlightAllowed()
		{
			return true;
		}

		/// <summary>
		/// Whether fast highlight mode is currently active.
		/// </summary>
		/// <returns></returns>
		public bool IsFastHighlightActive()
		{
			return fIsFastHighlightActive;
		}

		/// <summary>
		/// Set fast highlight mode active or inactive.
		/// </summary>
		/// <param name="inIsActive">Active or inactive</param>
		public void SetFastHighlightMode(bool inIsActive)
		{
			fIsFastHighlightActive = inIsActive;
            lock (fLock)
            {
                foreach (var bridge in fScriptBridgeList)
                {
                    bridge.SetFastHighlightMode(inIsActive);
                }
            }
		}
		#endregion

		#region EventHandler<ScreenReaderStatusEvent>

		public void Handle(ScreenReaderStatusEvent message)
		{
			if (message.IsEnabled)
			{
                lock (fLock)
                {
                    foreach (var bridge in fScriptBridgeList)
                    {
                        bridge.DisableInsertionPoint();
                    }
                }
			}
			else
			{
				// If we are in reflowable mode, we want to re-enable the
				// insertion capabilities
				if (!fBookNav.IsFixedLayout && !fBookNav.IsFacingPages)
				{
                    lock (fLock)
                    {
                        foreach (var bridge in fScriptBridgeList)
                        {
                            bridge.EnableInsertionPoint();
                        }
                    }
				}
			}
		}

		#endregion
		#region EventHandler<PageRequestEvent>

		// Under Awesomium the browser's requests come as events; the browser hands them to PageRequest.
		public void Handle(PageRequestEvent message)
		{
			var browser = Browser as AweWebBrowser;
			if (browser == null)
				return;

			var e = new PageRequestEventArgs(message.URL) { IsNavigation = message.IsNavigation };
			browser.NotifyPageRequest(e);
			message.Book = e.Book;
			message.Cancel = e.Cancel;
		}

		#endregion
		#region Constants
		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Property to indicate which frame holds the first page of a facing page 
		/// fixed-layout book
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private const string kEpubFrame1FrameName = "first-frame";

		/// -------------------------------------------------------------------------------------------
		/// <summary>
		/// Property to indicate which frame holds the second page of a facing page 
		/// fixed-layout book
		/// </summary>
		/// -------------------------------------------------------------------------------------------
		private const string kEpubFrame2FrameName = "second-frame";

		#endregion
	}
}
