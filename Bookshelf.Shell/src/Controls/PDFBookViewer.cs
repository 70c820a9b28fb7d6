/*
 * Shows a PDF-backed picture book as a WPF viewer control. Rendering, selection, zoom, navigation
 * and accessible text are passed on to one WPDFViewer, while this class handles WPF input,
 * cursors, dialogs, printing and text-to-speech. The constructor wires viewer and image events
 * through InitEvents, and Dispose removes them through ClearEvents. Navigation runs through
 * DoGoToBookLocation, which splits relative steps from absolute targets, and each viewer
 * LocationChanged rebuilds the link and graphic list that Tab, U and G move through. Hand-tool
 * panning shares a start point, saved offsets and a DispatcherTimer between the mouse handlers and
 * PanView, and screen-reader events from the aggregator switch the insertion caret and force
 * single page mode.
 */
using System;
using System.Collections.Generic;
using Bookshelf.Core.Interfaces;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Threading;
using System.Timers;
using Bookshelf.Shell.ViewModels;
using Bookshelf.Shell.Forms;
using System.Windows.Interop;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Viewer for WVBKPictureBook content. It implements IZoom for zoom and pan mode,
    /// IFastHighlights through the overrides below, and IHandle so the event aggregator can deliver
    /// screen-reader status changes to Handle.
    /// </summary>
    public class PDFBookViewer : VBKViewerBase, IZoom, IFastHighlights, IHandle<ScreenReaderStatusEvent>
    {
        /// <summary>
        /// The native-backed viewer that owns page layout, the drawing surface, selection and
        /// caret. Almost every override here forwards to it, so it must exist for the whole life of
        /// the control.
        /// </summary>
        readonly WPDFViewer fPDFViewer;
        /// <summary>
        /// Only read when printing, to put the account holder's name and email address in the page
        /// footer.
        /// </summary>
        readonly WAssetManager fAssetManager;
        WVBKPictureBook fBook;
        /// <summary>
        /// Returned as Children; nothing in this class adds to it.
        /// </summary>
        List<UIElement> fChildren;
        /// <summary>
        /// Holds the accessible links and graphics of the current view. LoadAxObjects refills it on
        /// each location change, and keyboard navigation moves its current object.
        /// </summary>
        AxObjectManager fAxObjectManager;
        /// <summary>
        /// Source of chapter locations for NextChapter and PreviousChapter. The constructor casts
        /// the base view model to this type, so any other TableOfContentsViewModel subtype throws
        /// there.
        /// </summary>
        PictureBookTableOfContentsViewModel fToCVM;
        /// <summary>
        /// Stored by SetSearchResults and sent to the viewer again after each absolute navigation.
        /// </summary>
        WPictureBookSearchResults fSearchResults;
        /// <summary>
        /// Position of the text-to-speech reader. Its End is where the next spoken chunk starts,
        /// and null means start at the end of the current selection.
        /// </summary>
        WTextRange fTTSLastSpokenRange;
        /// <summary>
        /// Set when a chunk is handed to Speak and cleared once the engine reports speaking, so
        /// OnIsSpeakingChanged doesn't queue another chunk in between.
        /// </summary>
        bool fWaitingToSpeak;
        /// <summary>
        /// Set by StopSpeak and cleared by PlayPauseSpeak. While it is set, finishing a chunk
        /// doesn't start the next one.
        /// </summary>
        bool fTTSStopped;
        bool fIsInPanMode;
        /// <summary>
        /// Mouse position in fBookImage coordinates when the pan drag began. Each pan step measures
        /// from this point, not from the previous move.
        /// </summary>
        Point fPanStart;
        Point fPanLastPos;
        /// <summary>
        /// Scroll offsets captured at mouse down. PanView adds the total drag distance to these, so
        /// the steps never pile up.
        /// </summary>
        double fPanHorizontalOffset;
        double fPanVerticalOffset;
        /// <summary>
        /// Fires PanView for moves that arrive within 67 ms of the last direct pan, so the final
        /// position of a fast drag is still applied.
        /// </summary>
        readonly DispatcherTimer fPanTimer;
        /// <summary>
        /// Time of the last pan done straight from OnMouseMove. Timer-driven pans don't update it.
        /// </summary>
        DateTime fPanLastTime;

        /// <summary>
        /// Null until WPF calls CreateAutomationPeer. The key handlers check it before raising
        /// focus-changed events.
        /// </summary>
        PDFBookViewerAutomationPeer fPeer;
        /// <summary>
        /// Kept in a field so the print job and its event handlers stay reachable after the dialog
        /// code that starts it returns.
        /// </summary>
        PrintJob fPrintJob;

        #region Constructor
        /// <summary>
        /// The book passed in is both wrapped by the new WPDFViewer and kept as fBook, so Book and
        /// the viewer always refer to the same book.
        /// </summary>
        public PDFBookViewer(ILogEx inLog,
                             IEventAggregator eventAggregator,
                             ImageResource imageResource,
                             WAssetManager assetManager,
                             WVBKPictureBook inBook,
                             TableOfContentsViewModel inTableOfContentsVM)
            : base(inLog, eventAggregator, imageResource)
        {
            fPDFViewer = new WPDFViewer(inBook);
            fBook = inBook;
            fChildren = new List<UIElement>();
            fAxObjectManager = new AxObjectManager();
            fToCVM = (PictureBookTableOfContentsViewModel)inTableOfContentsVM;
            fSearchResults = null;
            fAssetManager = assetManager;
            fIsAutomationPeerEnabled = false;

            // Handle Screen Reader Event
            fEventAggregator = eventAggregator;
            // Subscribing lets the aggregator call Handle(ScreenReaderStatusEvent) for this
            // instance.
            fEventAggregator.Subscribe(this);
            // Starting the clock at construction means the first pan move is compared against this
            // time.
            fPanLastTime = DateTime.Now;
            fPanTimer = new DispatcherTimer(DispatcherPriority.Normal);
            // Each timer tick applies the most recent stored mouse position. PanView stops the
            // timer itself, so a tick runs once per Start.
            fPanTimer.Tick += delegate
            {
                PanView();
            };

            // Section navigation in this viewer steps page by page, so the previous and next
            // labels use the page texts. GoToBookmark sends these same labels.
            fPreviousSectionText = Properties.Resources.PreviousPage;
            fNextSectionText = Properties.Resources.NextPage;

            fTTSLastSpokenRange = new WTextRange(0, 0);
            fTTSLastSpokenRange = null;
            // Runs last, after fPDFViewer and the other fields exist, because the handlers it
            // attaches read them.
            InitEvents();
        }
        #endregion Constructor

        /// <summary>
        /// Connects viewer callbacks (scroll, selection, location, redraw, DRM state, clipboard,
        /// search, tooltip, links, hand tool) and the image's mouse and context-menu events to this
        /// control. Any handler added here needs a matching removal in ClearEvents.
        /// </summary>
        void InitEvents()
        {
            fPDFViewer.ScrollInfoChanged += OnScrollInfoChanged;
            fPDFViewer.ScrollPositionChanged += OnScrollChanged;
            fPDFViewer.ShowNoteDeleteWarning += OnShowNoteDeleteWarning;
            fPDFViewer.EditNote += OnViewEditNote;
            fPDFViewer.SelectionChanged += SelectionChanged;
            fPDFViewer.LocationChanged += LocationChanged;
            fPDFViewer.Redraw += OnRedraw;
            fPDFViewer.ViewLayoutChanged += OnLayoutChanged;
            fPDFViewer.CopyDRMStateChanged += OnCopyDRMStateChanged;
            fPDFViewer.PrintDRMStateChanged += OnPrintDRMStateChanged;
            fPDFViewer.CopyText += OnCopyTextToClipboard;
            fPDFViewer.DragSelection += OnDragSelection;
            fPDFViewer.SearchForTerms += OnSearchForTerms;
            fPDFViewer.UpdateToolTip += OnToolTipChanged;
            fPDFViewer.OpenUrl += OnOpenUrl;
            fPDFViewer.NavigateToLocationEvent += OnNavigateToLocation;
            fPDFViewer.HandToolChange += OnHandToolChanged;
            fBookImage.ContextMenuOpening += OnContextMenuOpening;
            fBookImage.MouseLeftButtonUp += OnMouseUp;
            fBookImage.MouseLeftButtonDown += OnMouseDown;
            fBookImage.MouseMove += OnMouseMove;
        }

        /// <summary>
        /// Removes each handler that InitEvents attached, so the viewer and image no longer call
        /// into this control after Dispose.
        /// </summary>
        void ClearEvents()
        {
            fPDFViewer.EditNote -= OnViewEditNote;
            fPDFViewer.SelectionChanged -= SelectionChanged;
            fPDFViewer.LocationChanged -= LocationChanged;
            fPDFViewer.Redraw -= OnRedraw;
            fPDFViewer.ScrollInfoChanged -= OnScrollInfoChanged;
            fPDFViewer.ScrollPositionChanged -= OnScrollChanged;
            fPDFViewer.ShowNoteDeleteWarning -= OnShowNoteDeleteWarning;
            fPDFViewer.ViewLayoutChanged -= OnLayoutChanged;
            fPDFViewer.CopyDRMStateChanged -= OnCopyDRMStateChanged;
            fPDFViewer.PrintDRMStateChanged -= OnPrintDRMStateChanged;
            fPDFViewer.CopyText -= OnCopyTextToClipboard;
            fPDFViewer.DragSelection -= OnDragSelection;
            fPDFViewer.SearchForTerms -= OnSearchForTerms;
            fPDFViewer.UpdateToolTip -= OnToolTipChanged;
            fPDFViewer.OpenUrl -= OnOpenUrl;
            fPDFViewer.NavigateToLocationEvent -= OnNavigateToLocation;
            fPDFViewer.HandToolChange -= OnHandToolChanged;
            fBookImage.ContextMenuOpening -= OnContextMenuOpening;
            fBookImage.MouseLeftButtonUp -= OnMouseUp;
            fBookImage.MouseLeftButtonDown -= OnMouseDown;
            fBookImage.MouseMove -= OnMouseMove;
        }

        #region AutomationProvider pass-through methods
        /// <summary>
        /// Gives screen readers the text of the focused accessible object. When no object is
        /// current, it falls back to the book title followed by a fixed label.
        /// </summary>
        public string GetAutomationText()
        {
            string focusText = string.Empty;
            AxObject curObject = fAxObjectManager.Current;
            if (curObject != null)
            {
                focusText = curObject.AutomationText;
            }
            else
            {
                focusText = fPDFViewer.GetTitle() + "Book Content";
            }
            return focusText;
        }
        #endregion AutomationProvider pass-through methods

        #region Public zoom methods
        public bool CanZoomIn { get { return fPDFViewer.CanZoomIn(); } }
        public bool CanZoomOut { get { return fPDFViewer.CanZoomOut(); } }
        
        /// <summary>
        /// The setter keeps the cursor, the viewer's hand tool and listeners in step. Example: set
        /// to true shows the open-hand cursor, turns the viewer's hand tool on and raises
        /// IsInPanModeChanged. Set to false restores the arrow.
        /// </summary>
        public bool IsInPanMode
        {
            get 
            { 
                return fIsInPanMode;  
            }
            set
            { 
                fIsInPanMode = value;
                if (fIsInPanMode)
                {
                    this.Cursor = fImageResource.OpenHandCursor;
                }
                else
                {
                    this.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                fPDFViewer.SetHandToolActive(value);
                NotifyIsInPanModeChangedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Does nothing once the viewer reports its zoom limit. ZoomOut follows the same rule.
        /// </summary>
        public void ZoomIn()
        {
            if (CanZoomIn)
            {
                fPDFViewer.ZoomIn();
            }
        }

        public void ZoomOut()
        {
            if (CanZoomOut)
            {
                fPDFViewer.ZoomOut();
            }
        }

        public void ZoomToFit()
        {
            fPDFViewer.ZoomToFit();
        }
        #endregion Public zoom methods

        #region IZoom
        public event EventHandler<EventArgs> IsInPanModeChanged;

        /// <summary>
        /// Raises IsInPanModeChanged only when a handler is attached, because calling a null
        /// delegate would throw.
        /// </summary>
        void NotifyIsInPanModeChangedChanged(Object sender, EventArgs e)
        {
            if (IsInPanModeChanged != null)
            {
                IsInPanModeChanged(sender, e);
            }
        }
        #endregion IZoom

        #region IDisposable

        /// <summary>
        /// Handlers are removed before base.Dispose, so no viewer callback reaches a control that
        /// is partly torn down.
        /// </summary>
        public override void Dispose()
        {
            ClearEvents();

            base.Dispose();
        }
        #endregion

        #region Public Properties
        #region children
        public override IEnumerable<UIElement> Children
        {
            get
            {
                return fChildren;
            }
        }
        #endregion
        #endregion

        #region Editing Methods
        public override void ClearSelection()
        {
            fPDFViewer.ClearSelection();
        }

        public override bool HasSelection()
        {
            return fPDFViewer.HasSelection();
        }

        public override void MakeHighlight()
        {
            fPDFViewer.MakeHighlight();
        }

        public override void MakeHighlightWithNote()
        {
            fPDFViewer.MakeAndEditHighlight();
        }

        /// <summary>
        /// Converts the results to the picture-book form and keeps them in fSearchResults, so
        /// absolute navigation can send them again. A null argument stores and sends null.
        /// </summary>
        public override void SetSearchResults(SearchResults results)
        {
            fSearchResults = (results != null) ? results.ToPictureBookSearchResults() : null;
            fPDFViewer.SetSearchResults(fSearchResults);
        }

        public override void ClearSearchResults()
        {
            fPDFViewer.ClearSearchResults();
        }

        public override string GetTextForRange(WTextRange inRange)
        {
            return fPDFViewer.AccessibilityTextForRange(inRange);
        }

        /// <summary>
        /// The whole print flow is queued on the application dispatcher, so the caller returns at
        /// once and the dialogs open on the UI thread. Any exception inside is logged and not
        /// rethrown.
        /// </summary>
        public override void Print()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                try
                {
                    // A null chooser means printing isn't permitted for this book, and the user
                    // gets the not-allowed message instead of the range dialog.
                    WPrintRangeChooser pmc = fPDFViewer.GetPrintRangeChooser();
                    if (pmc == null)
                    {
                        //bail
                        MessageViewModel mvm = IoC.Get<MessageViewModel>();
                        mvm.DisplayName = Properties.Resources.PrintNotAllowedTitle;
                        mvm.Description = Properties.Resources.PrintNotAllowedMessage;
                        mvm.Instruction = string.Empty;
                        mvm.AcceptText = Properties.Resources.OK;
                        mvm.CancelText = string.Empty;
                        mvm.Image = fImageResource.WarningImage;
                        mvm.ImageAltText = Properties.Resources.WarningIcon;
                        IoC.Get<IWindowManager>().ShowDialog(mvm);
                    }
                    else
                    {
                        PrintChooserViewModel pcvm = IoC.Get<PrintChooserViewModel>();
                        pcvm.Init(Book, pmc);
                        var result = IoC.Get<IWindowManager>().ShowDialog(pcvm);
                        // ShowDialog returns a nullable bool, so only an explicit true starts a
                        // print. Cancel and close both skip printing.
                        if (result == true)
                        {
                            // The job takes the page range the user picked in the chooser. Its
                            // Init and End events call into the viewer's StartPrint and EndPrint.
                            fPrintJob = new PrintJob(Book.ISBN,
                                                            pmc.FromIndex,
                                                            pmc.ToIndex,
                                                            pmc.FromPage,
                                                            pmc.ToPage,
                                                            fPDFViewer.GetTitle());
                            fPrintJob.PrintJobInit += new EventHandler<PrintInitEventArgs>(OnPrintJobInit);
                            fPrintJob.PrintPageExec += new EventHandler<PrintJobEventArgs>(OnPrintPageExec);
                            fPrintJob.PrintJobEnd += new EventHandler<PrintJobEventArgs>(OnPrintJobEnd);

                            // The disclaimer text is formatted with the user's full name as the
                            // first argument and the email address as the second.
                            string footerText = string.Format(Properties.Resources.PrintDisclaimerText,
                                                    fAssetManager.FirstName + " " + fAssetManager.LastName,
                                                    fAssetManager.EmailAddress);
                            // The chooser hears of success only when Start returns true.
                            if (fPrintJob.Start(footerText) == true)
                            {
                                pmc.ReportPrintSuccess();
                            }
                        }
                        // Runs after the dialog whether printing was chosen or not. An exception
                        // thrown earlier in this block goes straight to the catch.
                        pmc.Dispose();
                    }
                }
                catch (Exception e)
                {
                    fLog.Error(e);
                }
            }));
        }

        public override void SaveBookmark()
        {
            fPDFViewer.SaveBookmark();
        }

        public override void MakeBookmark()
        {
            fPDFViewer.MakeUserBookmark();
        }

        /// <summary>
        /// Section navigation labels are refreshed before the jump. The return value is whatever
        /// the viewer reports for restoring its saved bookmark.
        /// </summary>
        public override bool GoToBookmark()
        {
            OnUpdateSectionNavigation(this, new SectionNavigationEventArgs(fPreviousSectionText, fNextSectionText));

            return fPDFViewer.GoToBookmark();
        }

        /// <summary>
        /// Turns the user bookmark into a book location and goes through the common
        /// GoToBookLocation path, so the viewer's location handling also applies.
        /// </summary>
        public override void GoToBookmark(WUserBookmark inBookmark)
        {
            OnUpdateSectionNavigation(this, new SectionNavigationEventArgs(fPreviousSectionText, fNextSectionText));
            GoToBookLocation(BookLocation.FromBookmark(Book, inBookmark));
        }

        /// <summary>
        /// The page label "Cover" is passed to BookLocation.FromPage as the home target.
        /// </summary>
        public override void GoToBookHome()
        {
            GoToBookLocation(BookLocation.FromPage(fBook, "Cover"));
        }
        #endregion

        #region Save Restore State
        /// <summary>
        /// Keeps the layout as the integer value of ViewerMode under "savedpagelayout" and the
        /// fast-highlight flag under "FastHighlights". It also has the viewer save its own reading
        /// bookmark.
        /// </summary>
        public override void SaveState(WViewerPrefs inPrefs, PersistState inState)
        {
            inState.SetValue("savedpagelayout", (int)ViewerMode);
            inState.SetValue("FastHighlights", IsFastHighlightActive());
            fPDFViewer.SaveBookmark();
        }

        /// <summary>
        /// Reads the values SaveState wrote. Missing keys fall back to single page mode and fast
        /// highlights off.
        /// </summary>
        public override void RestoreState(WViewerPrefs inPrefs, PersistState inState)
        {
            int iViewMode = inState.GetIntValue("savedpagelayout", (int)ViewerModeType.SinglePageMode);
            ViewerMode = (ViewerModeType)iViewMode;
            SetFastHighlightMode(inState.GetBooleanValue("FastHighlights", false));

            // Is automation peer enabled
            fEventAggregator.Publish(new ScreenReaderStatusRequestEvent());
        }
        #endregion

        #region clipboardmethods
        /// <summary>
        /// Copying only happens when the viewer allows it. Otherwise a warning dialog is queued on
        /// the dispatcher, and nothing reaches the clipboard.
        /// </summary>
        public override void CopySelection()
        {
            if (fPDFViewer.CanCopySelection() == true)
            {
                DoCopySelection();
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    //bail
                    MessageViewModel mvm = IoC.Get<MessageViewModel>();
                    mvm.DisplayName = Bookshelf.Shell.Properties.Resources.CopyNotAllowedTitle;
                    mvm.Description = Bookshelf.Shell.Properties.Resources.CopyNotAllowedMessage;
                    mvm.Instruction = string.Empty;
                    mvm.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
                    mvm.CancelText = string.Empty;
                    mvm.Image = fImageResource.WarningImage;
                    mvm.ImageAltText = Bookshelf.Shell.Properties.Resources.WarningIcon;
                    IoC.Get<IWindowManager>().ShowDialog(mvm);
                }));
            }
        }

        public override void SelectAll()
        {
            fPDFViewer.SelectAll();
        }
        #endregion

        public override bool AllowHighlights()
        {
            return true;
        }

        #region NavigationMethods
        /// <summary>
        /// Treats a section step as a page step: NextSection sends BookLocation.NextPage back
        /// through DoGoToRelativeLocation, which ends in fPDFViewer.NextPage.
        /// </summary>
        private void NextSection()
        {
            //navigate to next items..
            DoGoToRelativeLocation(BookLocation.NextPage);
        }

        private void PreviousSection()
        {
            //navigate to prev sections...
            DoGoToRelativeLocation(BookLocation.PreviousPage);
        }
        #endregion

        #region FastHighlights
        public override bool IsFastHighlightAllowed()
        {
            return true;
        }

        public override bool IsFastHighlightActive()
        {
            return fPDFViewer.IsFastHighlightModeActive();
        }

        public override void SetFastHighlightMode(bool inIsActive)
        {
            fPDFViewer.SetFastHighlightMode(inIsActive);
        }
        #endregion

        #region Book Location methods
        public override IBook Book
        {
            get { return fBook; }
        }

        public override bool HasPreviousSection
        {
            get { return fPDFViewer.HasPreviousPage(); }
        }

        public override bool HasNextSection
        {
            get { return fPDFViewer.HasNextPage(); }
        }

        public override BookLocation GetCurrentBookLocation()
        {
            return BookLocation.FromPDFLocation(fPDFViewer.GetCurrentLocation());
        }

        /// <summary>
        /// Continuous is checked first, so if the viewer ever reports both continuous and facing
        /// pages, the result is ContinuousMode.
        /// </summary>
        protected override ViewerModeType GetViewerMode()
        {
            if (fPDFViewer.IsContinuous())
            {
                return ViewerModeType.ContinuousMode;
            }
            else if (fPDFViewer.IsFacingPages())
            {
                return ViewerModeType.FacingPageMode;
            }
            return ViewerModeType.SinglePageMode;
        }

        /// <summary>
        /// Records the current location before the layout changes and returns to it afterwards,
        /// because a different layout can move the visible page. Each named mode sets both flags,
        /// so only one of continuous and facing stays on. An unknown mode leaves the layout alone
        /// but still navigates and raises OnViewModeChanged.
        /// </summary>
        protected override void SetViewerMode(ViewerModeType mode)
        {
            BookLocation loc = GetCurrentBookLocation();
            switch (mode)
            {
                case ViewerModeType.ContinuousMode:
                    {
                        fPDFViewer.SetFacingPages(false);
                        fPDFViewer.SetContinuous(true);
                    }
                    break;

                case ViewerModeType.FacingPageMode:
                    {
                        fPDFViewer.SetContinuous(false);
                        fPDFViewer.SetFacingPages(true);
                    }
                    break;

                case ViewerModeType.SinglePageMode:
                    {
                        fPDFViewer.SetContinuous(false);
                        fPDFViewer.SetFacingPages(false);
                    }
                    break;

                default:
                    break;
            }
            DoGoToBookLocation(loc); //try to keep us where we were...
            OnViewModeChanged();
        }
        #endregion

        #region automation
        /// <summary>
        /// Keeps the peer it creates so keyboard accessibility moves can raise focus-changed events
        /// on it.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer CreateAutomationPeer()
        {
            fPeer = new PDFBookViewerAutomationPeer(this, fPDFViewer);
            return fPeer;
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// The viewer is resized before the base class handles the new size.
        /// </summary>
        protected override void DoSetViewerSize(int scaledWidth, int scaledHeight, double scaleX, double scaleY)
        {
            fPDFViewer.SetViewerSize(scaledWidth, scaledHeight, scaleX, scaleY);
            base.DoSetViewerSize(scaledWidth, scaledHeight, scaleX, scaleY);
        }

        protected override double GetViewerWidth()
        {
            return fPDFViewer.GetViewerWidth();
        }
        protected override double GetViewerHeight()
        {
            return fPDFViewer.GetViewerHeight();
        }
        protected override WMenuItem GetContextualMenuForPoint(Point inPoint)
        {
            return fPDFViewer.GetContextualMenuForPoint(inPoint);
        }

        /// <summary>
        /// Draws the dirty area, then takes the viewer's pixel buffer. The size goes in as zero and
        /// comes back through the ref argument together with the pointer.
        /// </summary>
        protected override void Update(Int32Rect dirtyRect)
        {
            fPDFViewer.Draw(dirtyRect);
            fSurfaceSize = 0;
            fSurfacePtr = fPDFViewer.GetBytePtr(ref fSurfaceSize);
        }
        #endregion

        #region Logic Helpers
        /// <summary>
        /// Releases the viewer's buffer and clears the cached pointer and size, so nothing keeps
        /// using a released surface.
        /// </summary>
        protected override void ReleaseSurface()
        {
            fPDFViewer.ReleaseBytePtr();
            fSurfaceSize = 0;
            fSurfacePtr = IntPtr.Zero;
        }

        protected override void SetVScrollPos(float inPos)
        {
            fPDFViewer.SetVScrollPos(inPos);
        }

        protected override void SetHScrollPos(float inPos)
        {
            fPDFViewer.SetHScrollPos(inPos);
        }

        /// <summary>
        /// Null and NoLocation requests are ignored. The base call runs first for highlight
        /// handling, then the request is split into relative or absolute. fCurrentLocation is read
        /// back from the viewer afterwards, so it holds where the viewer actually is, not what was
        /// asked for.
        /// </summary>
        protected override void DoGoToBookLocation(BookLocation loc)
        {
            if (loc == null || loc == BookLocation.NoLocation)
            {
                return;
            }
            base.DoGoToBookLocation(loc); //do it for the highlight
            if (loc.IsRelative)
            {
                DoGoToRelativeLocation(loc);
            }
            else
            {
                DoGoToAbsoluteLocation(loc);
            }
            fCurrentLocation = GetCurrentBookLocation();
        }

        /// <summary>
        /// Only valid relative locations are handled. Chapters go to the table of contents' next
        /// and previous section locations. Pages go to the viewer. Sections go through NextSection
        /// and PreviousSection, which come back here as page steps. Any other relative value does
        /// nothing.
        /// </summary>
        private void DoGoToRelativeLocation(BookLocation inRelLoc)
        {
            if (!inRelLoc.IsRelative || !inRelLoc.IsValid())
            {
                return;
            }

            if (inRelLoc == BookLocation.NextChapter)
            {
                DoGoToAbsoluteLocation(fToCVM.GetNextSectionLocation());
            }
            else if (inRelLoc == BookLocation.PreviousChapter)
            {
                DoGoToAbsoluteLocation(fToCVM.GetPrevSectionLocation());
            }
            else if (inRelLoc == BookLocation.NextPage)
            {
                fPDFViewer.NextPage();
            }
            else if (inRelLoc == BookLocation.PreviousPage)
            {
                fPDFViewer.PreviousPage();
            }
            else if (inRelLoc == BookLocation.NextSection)
            {
                this.NextSection();
            }
            else if (inRelLoc == BookLocation.PreviousSection)
            {
                this.PreviousSection();
            }
        }

        /// <summary>
        /// Rejects relative or invalid locations, then navigates the viewer to the PDF location.
        /// </summary>
        private void DoGoToAbsoluteLocation(BookLocation inAbsLoc)
        {
            if (inAbsLoc.IsRelative || !inAbsLoc.IsValid())
            {
                return;
            }

            fPDFViewer.NavigateToLocation(inAbsLoc.PDFLocation);
            fPDFViewer.SetSearchResults(fSearchResults); //HACK to maintain search results...
        }

        /// <summary>
        /// Both arguments are ignored. Every position returns the same title-based text.
        /// </summary>
        protected override string GetAutomationText(Point inPosition, WTextUnit unit)
        {
            //PDF currently doesn't support pointing to a position and returning accessible text
            return fPDFViewer.GetTitle() + "Book Content";
        }

        protected override string GetVisibleText()
        {
            return fPDFViewer.GetVisibleText();
        }

        /// <summary>
        /// The ref argument lets the viewer move fTTSLastSpokenRange to the caret text it returns,
        /// so later speech continues from there.
        /// </summary>
        protected override string GetCaretText()
        {
            return fPDFViewer.GetCaretText(ref fTTSLastSpokenRange);
        }

        /// <summary>
        /// With no speech engine this does nothing. Engines that support pause and resume toggle.
        /// Otherwise a new chunk starts only when nothing is being spoken, and a press while
        /// speaking has no effect. Either way, clearing fTTSStopped lets chunks continue
        /// automatically again.
        /// </summary>
        public override void PlayPauseSpeak()
        {
            if(fTextToSpeech == null)
            {
                return;
            }
            fTTSStopped = false;
            if (fTextToSpeech.CanPauseResume)       // Windows 7/8 TTS will pause
            {
                fTextToSpeech.PauseResume();
            }
            else if (fTextToSpeech.IsSpeaking == false)
            {
                SpeakNextText();
            }
        }

        protected override string GetSelectedText(bool inLimitByCopyDRM, bool inIncludeAttribution)
        {
            return fPDFViewer.GetSelectionText(inLimitByCopyDRM, inIncludeAttribution);
        }

        /// <summary>
        /// In pan mode the cursor shows a grabbing hand while the mouse is captured for a drag and
        /// an open hand otherwise. Outside pan mode the viewer's cursor kind at the point maps to a
        /// WPF cursor, with Arrow for any kind not listed.
        /// </summary>
        protected override void SetCursorForPoint(Point p)
        {
            if (IsInPanMode)
            {
                this.Cursor = (fBookImage.IsMouseCaptured) ? fImageResource.GrabHandCursor : fImageResource.OpenHandCursor;
                return;
            }
            WCursor cs = fPDFViewer.MouseIsOverPoint(p);
            switch (cs)
            {
                case WCursor.eWCursorLink:
                   this.Cursor = System.Windows.Input.Cursors.Hand;
                    break;
                case WCursor.eWCursorVertCaret:
                   this.Cursor = System.Windows.Input.Cursors.IBeam;
                    break;
                case WCursor.eWCursorHorzScroll:
                   this.Cursor = System.Windows.Input.Cursors.SizeWE;
                    break;
                case WCursor.eWCursorAutoscrollN:
                   this.Cursor = System.Windows.Input.Cursors.ScrollN;
                    break;
                case WCursor.eWCursorAutoscrollS:
                   this.Cursor = System.Windows.Input.Cursors.ScrollS;
                    break;
                case WCursor.eWCursorAutoscrollNS:
                   this.Cursor = System.Windows.Input.Cursors.ScrollNS;
                    break;
                case WCursor.eWCursorAutoscrollW:
                   this.Cursor = System.Windows.Input.Cursors.ScrollW;
                    break;
                case WCursor.eWCursorAutoscrollE:
                   this.Cursor = System.Windows.Input.Cursors.ScrollE;
                    break;
                case WCursor.eWCursorAutoscrollWE:
                   this.Cursor = System.Windows.Input.Cursors.ScrollWE;
                    break;
                default:
                   this.Cursor = System.Windows.Input.Cursors.Arrow;
                    break;
            }
        }

        protected override void SetAutoScroll(WScrollStamp kind, Point loc)
        {
            fPDFViewer.SetAutoScroll(kind, loc);
        }
        #endregion

        #region event Handlers
        /// <summary>
        /// Viewer selection callback, sent on as the base OnSelectionChanged event with this
        /// control as sender.
        /// </summary>
        protected void SelectionChanged()
        {
            OnSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keys are read differently depending on whether the insertion caret is showing. With the
        /// caret, arrows, Home and End move the caret and pass the shift flag on. Without it,
        /// unmodified keys scroll or turn pages, so Left and Right move a line up and down. Any key
        /// not marked handled goes on to base.OnKeyDown.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs args)
        {
            //ignore keypresses with alt key down (menu devs)
            if ((Keyboard.Modifiers & ModifierKeys.Alt) > 0 || args.Handled)
            {
                base.OnKeyDown(args);
                return;
            }
            bool bShowingInsertionCaret = fPDFViewer.IsShowInsertionCaret();
            bool ctrlKey = ((Keyboard.Modifiers & ModifierKeys.Control) > 0);
            bool shiftKey = ((Keyboard.Modifiers & ModifierKeys.Shift) > 0);
            // Counts only Ctrl and Shift. Alt was already turned away above.
            bool noModifier = (!ctrlKey && !shiftKey) ? true : false;
            bool shiftOnly = (shiftKey && !ctrlKey) ? true : false;


            switch (args.Key)
            {
                case Key.C:
                    if (ctrlKey)        // Ctrl-C Copy Selection
                    {
                        CopySelection();
                        args.Handled = true;
                    }
                    break;
                case Key.Left:
                    if (bShowingInsertionCaret)
                    {
                        if (ctrlKey)    // Ctrl-left moves word left
                        {
                            fPDFViewer.MoveWordLeft(shiftKey);
                        }
                        else            // left moves character left
                        {
                            fPDFViewer.MoveCharacterLeft(shiftKey);
                        }
                        args.Handled = true;
                    }
                    else if (noModifier)
                    {
                        fPDFViewer.MoveLineUp();
                        args.Handled = true;
                    }
                    break;
                case Key.Right:
                    if (bShowingInsertionCaret)
                    {
                        if (ctrlKey)    // Ctrl-right moves word right
                        {
                            fPDFViewer.MoveWordRight(shiftKey);
                        }
                        else            // right moves character right
                        {
                            fPDFViewer.MoveCharacterRight(shiftKey);
                        }
                        args.Handled = true;
                    }
                    else if (noModifier)
                    {
                        fPDFViewer.MoveLineDown();
                        args.Handled = true;
                    }
                    break;
                case Key.Down:
                    if (bShowingInsertionCaret)
                    {
                        if (ctrlKey)    // Ctrl-down moves paragraph down
                        {
                            fPDFViewer.MoveParagraphDown(shiftKey);
                        }
                        else            // down moves one line down
                        {
                            fPDFViewer.MoveLineDown(shiftKey);
                        }
                        args.Handled = true;
                    }
                    else if (noModifier)
                    {
                        fPDFViewer.MoveLineDown();
                        args.Handled = true;
                    }
                    break;
                case Key.Up:
                    if (bShowingInsertionCaret)
                    {
                        if (ctrlKey)    // Ctrl-Up moves paragraph up
                        {
                            fPDFViewer.MoveParagraphUp(shiftKey);
                        }
                        else            // Up moves one line up
                        {
                            fPDFViewer.MoveLineUp(shiftKey);
                        }
                        args.Handled = true;
                    }
                    else if (noModifier)
                    {
                        fPDFViewer.MoveLineUp();
                        args.Handled = true;
                    }
                    break;
                case Key.Home:
                    if ((bShowingInsertionCaret == false) && noModifier)
                    {
                        fPDFViewer.MoveToDocumentStart();
                        args.Handled = true;
                    }
                    else if (bShowingInsertionCaret)
                    {
                        fPDFViewer.MoveToDocumentStart(shiftKey);
                        args.Handled = true;
                    }
                    break;
                case Key.End:
                    if ((bShowingInsertionCaret == false) && noModifier)
                    {
                        fPDFViewer.MoveToDocumentEnd();
                        args.Handled = true;
                    }
                    else if (bShowingInsertionCaret)
                    {
                        fPDFViewer.MoveToDocumentEnd(shiftKey);
                        args.Handled = true;
                    }
                    break;
                // Without the caret, unmodified PageUp turns back a page. Ctrl+PageUp takes the
                // section path with or without the caret, and that path ends in a page step.
                case Key.PageUp:
                    if ((bShowingInsertionCaret == false) && noModifier)
                    {
                        fPDFViewer.PreviousPage();
                        args.Handled = true;
                    }
                    else if (ctrlKey)   // Ctrl-Page Up - TOC Previous
                    {
                        GoToBookLocation(BookLocation.PreviousSection);
                        args.Handled = true;
                    }
                    break;
                // Unmodified PageDown uses the viewer's PageDownKey, not NextPage, so its step is
                // decided by the viewer.
                case Key.PageDown:
                    if ((bShowingInsertionCaret == false) && noModifier)
                    {
                        fPDFViewer.PageDownKey();
                        args.Handled = true;
                    }
                    else if (ctrlKey)   // Ctrl-Page Down - TOC Next
                    {
                        GoToBookLocation(BookLocation.NextSection);
                        args.Handled = true;
                    }
                    break;
                // Space pages only when no caret is shown. Example: Space goes forward a page,
                // Shift+Space goes back, and Ctrl+Space is left to the base class.
                case Key.Space:
                    if (bShowingInsertionCaret == false)
                    {
                        if (noModifier)
                        {
                            fPDFViewer.NextPage();
                            args.Handled = true;
                        }
                        else if (shiftOnly)
                        {
                            fPDFViewer.PreviousPage();
                            args.Handled = true;
                        }
                    }
                    break;
                // Tab moves through accessible objects only while the caret is showing. Shift
                // moves backwards. The focus-changed event is raised even when the move fails, and
                // then the key also goes to the base class.
                case Key.Tab:
                    if (bShowingInsertionCaret)
                    {
                        bool bHandled = false;
                        if (shiftKey)
                        {
                            bHandled = fAxObjectManager.MovePrevious();
                        }
                        else
                        {
                            bHandled = fAxObjectManager.MoveNext();
                        }
                        if (bHandled)
                        {
                            args.Handled = true;
                        }
                        if (fPeer != null)
                        {
                            fPeer.RaiseAutomationEvent(AutomationEvents.AutomationFocusChanged);
                        }
                    }
                    break;
                // Activates the current accessible object. The key is never marked handled, so the
                // base class also receives Enter.
                case Key.Enter:
                    {
                        fAxObjectManager.ActivateCurrent();
                    }
                    break;
                // Accessibility Keys
                case Key.U:
                    {
                        bool bHandled = false;
                        if (shiftKey)
                        {
                            bHandled = fAxObjectManager.MovePreviousLink();
                        }
                        else
                        {
                            bHandled = fAxObjectManager.MoveNextLink();
                        }
                        if (bHandled)
                        {
                            args.Handled = true;
                        }
                        if (fPeer != null)
                        {
                            fPeer.RaiseAutomationEvent(AutomationEvents.AutomationFocusChanged);
                        }
                    }
                    break;
                // G does the same for graphics as U does for links.
                case Key.G:
                    {
                        bool bHandled = false;
                        if (shiftKey)
                        {
                            bHandled = fAxObjectManager.MovePreviousGraphic();
                        }
                        else
                        {
                            bHandled = fAxObjectManager.MoveNextGraphic();
                        }
                        if (bHandled)
                        {
                            args.Handled = true;
                        }
                        if (fPeer != null)
                        {
                            fPeer.RaiseAutomationEvent(AutomationEvents.AutomationFocusChanged);
                        }
                    }
                    break;
                default:
                    break;
            }
            if (args.Handled == false)
            {
                base.OnKeyDown(args);
            }
        }

        /// <summary>
        /// Each time the control gets focus, the caret setup is applied again and the viewer is
        /// marked active.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            SetupInsertionCaret();
            fPDFViewer.SetWindowActive(true);
        }

        /// <summary>
        /// An active screen reader forces the caret and the PDF accessibility caret on. Otherwise
        /// the "caret.enabled" preference decides, but only if it exists. With neither, the caret
        /// stays as it was. A visible caret flashes with a 0.5 period.
        /// </summary>
        private void SetupInsertionCaret()
        {
            WViewerPrefs pref = IoC.Get<WViewerPrefs>();
            if (fIsAutomationPeerEnabled)
            {
                fPDFViewer.ShowInsertionCaret(true);
                fPDFViewer.SetEnablePDFAxCaret(true);
            }
            else if (pref.ValueExists("caret.enabled"))
            {
                fPDFViewer.ShowInsertionCaret(pref.GetBooleanValue("caret.enabled", false));
                fPDFViewer.SetEnablePDFAxCaret(pref.GetBooleanValue("caret.enabled", false));
            }
            if (fPDFViewer.IsShowInsertionCaret())
            {
                fPDFViewer.SetCaretFlashPeriod(0.5f);
            }
        }

        /// <summary>
        /// Viewer location callback. It clears the child elements on the page image and rebuilds
        /// the accessible objects for the new view, then raises the viewer location change as a
        /// BookLocation.
        /// </summary>
        private void LocationChanged(WPDFLocation inLocation)
        {
            fBookImage.ClearChildren();
            LoadAxObjects();
            OnViewerLocationChanged(BookLocation.FromPDFLocation(inLocation));
        }

        /// <summary>
        /// Refills the accessible object list from the viewer. Links become AxLink and graphics
        /// become AxGraphic, and every other object type is skipped. A null list leaves the manager
        /// empty.
        /// </summary>
        private void LoadAxObjects()
        {
            fAxObjectManager.ClearObjects();
            if (fPDFViewer != null)
            {
                List<WPDFAxObject> axObjects = fPDFViewer.GetAxObjects();
                if (axObjects != null)
                {
                    foreach (WPDFAxObject obj in axObjects)
                    {
                        if (obj.Type == AxObjType.eAxObjLink)
                        {
                            fAxObjectManager.AddObject(new AxLink(this, obj, fEventAggregator, fLog));
                        }
                        else if (obj.Type == AxObjType.eAxObjGraphic)
                        {
                            fAxObjectManager.AddObject(new AxGraphic(this, obj, fEventAggregator, fLog));
                        }
                    }
                }
            }
        }

        #region Dispatcher

        /// <summary>
        /// In pan mode this records the drag start and the current scroll offsets, and captures the
        /// mouse so moves outside the image still arrive. Outside pan mode the press goes to the
        /// viewer.
        /// </summary>
        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsInPanMode)
            {
                fPanStart = e.GetPosition(fBookImage);
                fPanHorizontalOffset = this.HorizontalOffset;
                fPanVerticalOffset = this.VerticalOffset;
                fBookImage.CaptureMouse();
                this.Cursor = fImageResource.GrabHandCursor;
                return;
            }
            fPDFViewer.MouseDown(sender, e);
        }

        /// <summary>
        /// Releasing capture ends panning, because OnMouseMove only pans while the image holds the
        /// capture.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsInPanMode)
            {
                fBookImage.ReleaseMouseCapture();
                this.Cursor = fImageResource.OpenHandCursor;
                return;
            }
            fPDFViewer.MouseUp(sender, e);
        }

        /// <summary>
        /// Pan moves are throttled. If more than 67 ms have passed since the last direct pan, it
        /// pans now and resets the clock. Otherwise the timer is set to the elapsed time and
        /// restarted. Example: a move 30 ms after a pan schedules a tick about 30 ms later, and
        /// each newer move stops and reschedules that tick.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (IsInPanMode && fBookImage.IsMouseCaptured)
            {
                if (fPanTimer.IsEnabled)
                {
                    fPanTimer.Stop();
                }
                fPanLastPos = e.GetPosition(fBookImage);
                var diff = DateTime.Now.Subtract(fPanLastTime);
                if (diff.TotalMilliseconds > 67)
                {
                    fPanLastTime = DateTime.Now;
                    PanView();
                }
                else
                {
                    fPanTimer.Interval = diff;
                    fPanTimer.Start();
                }
                return;
            }
            // Outside pan mode, a move counts as a drag only while the left button is down. The
            // tooltip is looked up on every move.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                fPDFViewer.MouseDragged(sender, e);
            }
            fPDFViewer.GetToolTipForPoint(e.GetPosition(fBookImage));
        }

        /// <summary>
        /// Scrolls by the opposite of the total drag. Both branches work out to start minus
        /// current. Example: start X 100, current X 140 and saved offset 200 give diff -40, so it
        /// scrolls to 160.
        /// </summary>
        private void PanView()
        {
            if (fPanTimer.IsEnabled)
            {
                fPanTimer.Stop();
            }
            Point diff = new Point( (fPanLastPos.X > fPanStart.X) ? -(fPanLastPos.X - fPanStart.X) : (fPanStart.X - fPanLastPos.X),
                                    (fPanLastPos.Y > fPanStart.Y) ? -(fPanLastPos.Y - fPanStart.Y) : (fPanStart.Y - fPanLastPos.Y) );
            ScrollToHorizontalOffset(fPanHorizontalOffset + diff.X);
            ScrollToVerticalOffset(fPanVerticalOffset + diff.Y);
        }

        #endregion Dispatcher

        #region Helpers

        /// <summary>
        /// Plain and styled copies are both taken with the same two true flags that GetSelectedText
        /// forwards as limit-by-copy-DRM and include-attribution, then both go to the clipboard
        /// handler.
        /// </summary>
        private void DoCopySelection()
        {
            string styledText = string.Empty;
            string unStyledText = string.Empty;
            unStyledText = fPDFViewer.GetSelectionText(true, true); // Copy Text to Clipboard
            styledText = fPDFViewer.GetStyledSelectionText(true, true); // Copy Styled Text to Clipboard
            OnCopyTextToClipboard(unStyledText, styledText);
        }

        /// <summary>
        /// Speaks the next chunk. On the first call after a reset, the reader starts at the end of
        /// the selection. Example: a selection ending at 120 with no last range gives [120,120], so
        /// reading starts at offset 120 and runs to the end of the full range. Any current
        /// selection is spoken instead, and then reading doesn't continue.
        /// </summary>
        private void SpeakNextText()
        {
            if (fTextToSpeech != null)
            {
                fWaitingToSpeak = true;
                WTextRange range = fPDFViewer.AccessibilityFullRange();
                WTextRange srange = fPDFViewer.AccessibilityRangeForSelection();
                if (fTTSLastSpokenRange == null)
                {
                    // Start at current selection
                    fTTSLastSpokenRange = new WTextRange(srange.End, srange.End);
                }
                range.Start = fTTSLastSpokenRange.End;
                string toSpeak = HasSelection() ? GetSelectedText(false, false) : fPDFViewer.AccessibilityTextForRange(range, ref fTTSLastSpokenRange);
                fTextToSpeech.Speak(toSpeak);
            }
        }

        /// <summary>
        /// Sets the stopped flag before the base call so an IsSpeaking change it causes won't queue
        /// another chunk.
        /// </summary>
        public override void StopSpeak()
        {
            fTTSStopped = true;
            fTTSLastSpokenRange = null;     // reset to restart previous or selected text
            base.StopSpeak();
        }

        /// <summary>
        /// When the engine stops speaking with no selection and no stop or pause, and no chunk is
        /// pending, the next chunk starts. This is what chains chunks into continuous reading.
        /// </summary>
        protected override void OnIsSpeakingChanged(object sender, EventArgs e)
        {
            if (fTextToSpeech == null)
            {
                return;
            }

            if (fTextToSpeech.IsSpeaking)
            {
                fWaitingToSpeak = false;
            }

            if (!HasSelection() && !fTTSStopped && !fWaitingToSpeak && !fTextToSpeech.IsSpeaking && !fTextToSpeech.IsPaused)
            {
                SpeakNextText();
            }

            base.OnIsSpeakingChanged(sender, e);
        }
        #endregion Helpers

        #region Screen Reader Listener

        /// <summary>
        /// Records screen-reader status and sets up the caret again. Turning a screen reader on
        /// also switches to single page mode, but turning it off leaves the layout alone.
        /// </summary>
        public void Handle(ScreenReaderStatusEvent inEvent)
        {
            fIsAutomationPeerEnabled = inEvent.IsEnabled;
            SetupInsertionCaret();

            // In Screen Reader Mode, set Single Page Mode
            if (inEvent.IsEnabled) { ViewerMode = ViewerModeType.SinglePageMode; }
        }

        #endregion Screen Reader Listener

        #region Print Handlers

        /// <summary>
        /// Sets up the viewer for the chosen device context, page area and range, and gives the job
        /// the returned end page. Without a viewer the end page is 0.
        /// </summary>
        private void OnPrintJobInit(object sender, PrintInitEventArgs piea)
        {
            if (fPDFViewer != null)
            {
                // Call native code to setup for printing
                piea.EndPage = fPDFViewer.StartPrint(piea.HDC,
                            piea.Left,
                            piea.Top,
                            piea.Width,
                            piea.Height,
                            piea.PrintRangeStart,
                            piea.PrintRangeEnd);
            }
            else
            {
                piea.EndPage = 0;
            }
        }

        private void OnPrintPageExec(object sender, PrintJobEventArgs pjea)
        {
        }

        /// <summary>
        /// The viewer's print session is ended unless the job reports a current page of -1.
        /// </summary>
        private void OnPrintJobEnd(object sender, PrintJobEventArgs pjea)
        {
            if (pjea.CurrentPage != -1 && fPDFViewer != null)
            {
                // Call native code to end printing
                fPDFViewer.EndPrint();
            }
        }

        #endregion Print Handlers

        #region PDFView event handlers
        protected void OnOpenUrl(string inUrl)
        {
            fEventAggregator.Publish(new ActivateLinkEvent(inUrl));
        }
        /// <summary>
        /// The viewer's hand-tool state goes through the IsInPanMode setter, so the cursor and
        /// IsInPanModeChanged follow it.
        /// </summary>
        protected void OnHandToolChanged(bool inIsHandToolActive)
        {
            IsInPanMode = inIsHandToolActive;
        }
        /// <summary>
        /// Links inside the PDF use the same GoToBookLocation path as the rest of the app.
        /// </summary>
        protected void OnNavigateToLocation(WPDFLocation inLoc)
        {
            GoToBookLocation(BookLocation.FromPDFLocation(inLoc));
        }
        #endregion PDFView event handlers
        #endregion
    }
}
