/*
 * Provides the shared WPF base for book viewers: a ScrollViewer that hosts a BookScroller showing
 * a WriteableBitmap. Subclasses draw into a native surface inside Update, and Render copies that
 * surface into the bitmap. Redraw requests are merged into fDirtyRect and flushed by a 1 ms
 * DispatcherTimer, while SetViewerSize resizes the bitmap and renders at once. The base also keeps
 * back and forward navigation stacks, wraps text-to-speech, builds context menus from WMenuItem
 * trees and relays viewer events. OnApplyTemplate must supply the scroll presenter before
 * SetViewerSize is called, and Dispose undoes the wiring done in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Bookshelf.Base;
using Bookshelf.Core;
using JalreRio.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.ClassExtensions;
using Bookshelf.Shell.Commands;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using Point = System.Windows.Point;

namespace Bookshelf.Shell.Controls
{
  public abstract class VBKViewerBase : ScrollViewer, IBookViewer, IDisposable, IFastHighlights, ITextToSpeech
  {
    /// <summary>
    /// Back history. GoToBookLocation pushes onto it when history is requested, and so does
    /// NavForward; the top entry is the most recent place left.
    /// </summary>
    private readonly Stack<BookLocation> fBackLocations;
    /// <summary>
    /// Forward history. Only NavBackward fills it, and any GoToBookLocation that records history
    /// empties it.
    /// </summary>
    private readonly Stack<BookLocation> fForwardLocations;
    protected readonly ImageResource fImageResource;
    protected WriteableBitmap fBitmap;
    protected BookScroller fBookImage;
    protected Grid fGrid;
    protected BookLocation fCurrentLocation;
    protected ILogEx fLog;
    /// <summary>
    /// Native pixel buffer that a subclass exposes during Update. Render copies fSurfaceSize bytes
    /// from it into fBitmap and then calls ReleaseSurface; when it is IntPtr.Zero there is nothing
    /// to copy.
    /// </summary>
    protected IntPtr fSurfacePtr;
    /// <summary>
    /// Total byte size of the surface. Render gets the row stride by dividing this by the bitmap's
    /// pixel height.
    /// </summary>
    protected int fSurfaceSize;
    protected WTextToSpeech fTextToSpeech;
    private ScrollContentPresenter fPresenter;
    private Point fCurrentMousePoint;
    /// <summary>
    /// Created lazily by the first OnRedraw call.
    /// </summary>
    protected DispatcherTimer fRedrawTimer;
    /// <summary>
    /// Region still waiting for the deferred redraw; OnDeferredRedraw resets it to Empty after
    /// rendering.
    /// </summary>
    protected Int32Rect fDirtyRect;
    protected IEventAggregator fEventAggregator;
    protected bool fIsAutomationPeerEnabled;
    /// <summary>
    /// Sent with UpdateSectionNavigation after GoToBookLocation; this class only reads these two
    /// labels.
    /// </summary>
    protected string fPreviousSectionText;
    protected string fNextSectionText;

    public event LocationChangedHandler ViewerLocationChanged;

    public event EventHandler ViewModeChanged;

    public event RoutedEventHandler VisualChildrenChanged;

    public event LinkEventHandler ActivateLink;

    public event ToolTipEventHandler ToolTipChanged;

    public event DRMStateChangedHandler CopyDRMStateChanged;

    public event DRMStateChangedHandler PrintDRMStateChanged;

    public event EventHandler<SearchBookEventArgs> SearchBook;

    public event UpdateSectionNavigationHandler UpdateSectionNavigation;

    public abstract void ClearSelection();

    public abstract bool HasSelection();

    public abstract void MakeHighlight();

    public abstract void MakeHighlightWithNote();

    public abstract void SetSearchResults(SearchResults results);

    public abstract void ClearSearchResults();

    public abstract void Print();

    public abstract void MakeBookmark();

    public abstract void SaveBookmark();

    public abstract bool GoToBookmark();

    public abstract void GoToBookmark(WUserBookmark inBookmark);

    public abstract void GoToBookHome();

    public abstract void SaveState(WViewerPrefs inPrefs, PersistState inState);

    public abstract void RestoreState(WViewerPrefs inPrefs, PersistState inState);

    public abstract void CopySelection();

    public abstract void SelectAll();

    public abstract bool AllowHighlights();

    protected abstract double GetViewerWidth();

    protected abstract double GetViewerHeight();

    protected abstract WMenuItem GetContextualMenuForPoint(Point inPoint);

    public abstract bool IsFastHighlightAllowed();

    public abstract bool IsFastHighlightActive();

    public abstract void SetFastHighlightMode(bool inIsActive);

    public abstract string GetTextForRange(WTextRange inRange);

    /// <summary>
    /// Defaults to the viewer itself; subclasses may return a different element.
    /// </summary>
    public virtual UIElement ContentElement
    {
      get
      {
        return this;
      }
    }

    public abstract IBook Book { get; }

    public abstract IEnumerable<UIElement> Children { get; }
    public abstract bool HasNextSection { get; }
    public abstract bool HasPreviousSection { get; }

    public abstract BookLocation GetCurrentBookLocation();

    /// <summary>
    /// Routes through the abstract GetViewerMode and SetViewerMode pair, so the subclass owns the
    /// actual mode.
    /// </summary>
    public ViewerModeType ViewerMode
    {
      get
      {
        return this.GetViewerMode();
      }
      set
      {
        this.SetViewerMode(value);
      }
    }

    public virtual void GoToBookLocation(BookLocation location)
    {
      this.GoToBookLocation(location, true);
    }

    /// <summary>
    /// With history on: standing at A and going to B clears the forward stack and pushes A onto the
    /// back stack. If the current location is invalid, it is not recorded. In both cases the
    /// section labels are published afterwards.
    /// </summary>
    public virtual void GoToBookLocation(BookLocation location, bool addToNavHistory)
    {
      if (addToNavHistory)
      {
        this.fForwardLocations.Clear();
        // This is read before DoGoToBookLocation runs, so it is the location being left.
        BookLocation currentBookLocation = this.GetCurrentBookLocation();
        if (currentBookLocation.IsValid())
          this.fBackLocations.Push(currentBookLocation);
      }
      this.DoGoToBookLocation(location);
      this.OnUpdateSectionNavigation(this, new SectionNavigationEventArgs(this.fPreviousSectionText, this.fNextSectionText));
    }

    /// <summary>
    /// Sizes the control, then works out the presenter's size in device pixels so the bitmap maps
    /// one pixel to one screen pixel. For example, an 800x600 presenter at a 1.5 device scale gives
    /// a 1200x900 bitmap at 144 DPI. fPresenter must already have been set by OnApplyTemplate.
    /// </summary>
    public void SetViewerSize(double inWidth, double inHeight)
    {
      this.Width = inWidth;
      this.Height = inHeight;
      // Forces layout so the presenter's ActualWidth and ActualHeight reflect the new Width and
      // Height before they are read.
      this.UpdateLayout();
      double scaleX = 1.0;
      double scaleY = 1.0;
      // When the control is not attached to a presentation source, the scale stays at 1.0.
      PresentationSource source = PresentationSource.FromVisual(this);
      if (source != null && source.CompositionTarget != null)
      {
        Matrix transformToDevice = source.CompositionTarget.TransformToDevice;
        scaleX = transformToDevice.M11;
        scaleY = transformToDevice.M22;
      }
      int scaledWidth = (int) (this.fPresenter.ActualWidth * scaleX);
      int scaledHeight = (int) (this.fPresenter.ActualHeight * scaleY);
      if (scaledWidth > 0 && scaledHeight > 0)
      {
        // The bitmap is reused while the pixel size is unchanged, so the image source is only
        // swapped on a real size change.
        if (this.fBitmap == null || scaledWidth != this.fBitmap.PixelWidth || scaledHeight != this.fBitmap.PixelHeight)
        {
          // Pbgra32 is 4 bytes per pixel. Setting the DPI to 96 times the scale makes the bitmap's
          // logical size match the presenter's size.
          this.fBitmap = new WriteableBitmap(scaledWidth, scaledHeight, 96.0 * scaleX, 96.0 * scaleY, PixelFormats.Pbgra32, null);
          this.fBookImage.Source = this.fBitmap;
        }
        // A size of zero or less on either axis skips both the bitmap and the subclass resize, and
        // only logs a warning.
        this.DoSetViewerSize(scaledWidth, scaledHeight, scaleX, scaleY);
      }
      else
        this.fLog.Warn("VBKViewerBase::SetViewerSize illegal size width = {0}, height = {1}", new object[2]
        {
          scaledWidth,
          scaledHeight
        });
    }

    public virtual bool CanNavBackward()
    {
      return this.fBackLocations.Count > 0;
    }

    public virtual bool CanNavForward()
    {
      return this.fForwardLocations.Count > 0;
    }

    public virtual void NavBackward()
    {
      if (!this.CanNavBackward())
        return;
      // Example: back holds [A] and the current location is B. A is popped, B goes onto forward,
      // and the viewer moves to A. Calling DoGoToBookLocation directly keeps the history from
      // being touched a second time.
      BookLocation loc = this.fBackLocations.Pop();
      this.fForwardLocations.Push(this.GetCurrentBookLocation());
      this.DoGoToBookLocation(loc);
    }

    public virtual void NavForward()
    {
      if (!this.CanNavForward())
        return;
      BookLocation loc = this.fForwardLocations.Pop();
      this.fBackLocations.Push(this.GetCurrentBookLocation());
      this.DoGoToBookLocation(loc);
    }

    /// <summary>
    /// Marks the whole viewer as dirty. OnRedraw treats Int32Rect.Empty as a full-view request, so
    /// the actual render happens on the next timer tick.
    /// </summary>
    public virtual void Invalidate()
    {
      this.fDirtyRect.X = 0;
      this.fDirtyRect.Y = 0;
      this.fDirtyRect.Width = (int)this.GetViewerWidth();
      this.fDirtyRect.Height = (int)this.GetViewerHeight();
      this.OnRedraw(Int32Rect.Empty);
    }

    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
      return this.CreateAutomationPeer();
    }

    /// <summary>
    /// Detaches every handler the constructor attached, then drops the scroller, bitmap and speech
    /// engine. Afterwards the speech methods find fTextToSpeech null and do nothing or return
    /// false.
    /// </summary>
    public virtual void Dispose()
    {
      this.fBookImage.MouseDown -= new MouseButtonEventHandler(this.OnMouseDown);
      this.fBookImage.MouseMove -= new MouseEventHandler(this.OnMouseMove);
      this.fBookImage.MouseUp -= new MouseButtonEventHandler(this.OnMouseUp);
      this.fBookImage.OnSetHPos -= new BookScroller.SetPosHandler(this.OnHScrollChanged);
      this.fBookImage.OnSetVPos -= new BookScroller.SetPosHandler(this.OnVScrollChanged);
      this.fBookImage.ClearChildren();
      this.fBookImage.Dispose();
      this.fBookImage = null;
      if (this.fRedrawTimer != null)
        this.fRedrawTimer.Tick -= new EventHandler(this.OnDeferredRedraw);
      this.fSurfacePtr = IntPtr.Zero;
      this.fBitmap = null;
      this.fTextToSpeech.IsSpeakingChanged -= new EventHandler(this.OnIsSpeakingChanged);
      this.fTextToSpeech.Dispose();
      this.fTextToSpeech = null;
    }

    /// <summary>
    /// If the engine supports pause and resume, this toggles it. Otherwise it only starts speaking
    /// when idle, reading the selection if there is one and otherwise the text at the caret.
    /// </summary>
    public virtual void PlayPauseSpeak()
    {
      if (this.fTextToSpeech == null)
        return;
      if (this.fTextToSpeech.CanPauseResume)
        this.fTextToSpeech.PauseResume();
      else if (!this.fTextToSpeech.IsSpeaking)
      {
        string caretText = this.GetCaretText();
        this.fTextToSpeech.Speak(this.HasSelection() ? this.GetSelectedText(false, false) : this.GetCaretText());
      }
    }

    public virtual void StopSpeak()
    {
      if (this.fTextToSpeech == null)
        return;
      this.fTextToSpeech.Stop();
    }

    /// <summary>
    /// Mirrors PlayPauseSpeak: true exactly when that method would toggle or start speech.
    /// </summary>
    public virtual bool CanPlayPauseSpeak()
    {
      if (this.fTextToSpeech != null)
        return this.fTextToSpeech.CanPauseResume || !this.fTextToSpeech.IsSpeaking;
      return false;
    }

    /// <summary>
    /// Stopping makes sense while paused or speaking.
    /// </summary>
    public virtual bool CanStopSpeak()
    {
      if (this.fTextToSpeech != null)
        return this.fTextToSpeech.IsPaused || this.fTextToSpeech.IsSpeaking;
      return false;
    }

    public virtual bool IsSpeaking()
    {
      if (this.fTextToSpeech != null)
        return this.fTextToSpeech.IsSpeaking;
      return false;
    }

    public virtual bool IsPaused()
    {
      if (this.fTextToSpeech != null)
        return this.fTextToSpeech.IsPaused;
      return false;
    }

    public event EventHandler<EventArgs> IsSpeakingChanged;

    /// <summary>
    /// Relays the speech engine's event with the engine as sender.
    /// </summary>
    protected virtual void OnIsSpeakingChanged(object sender, EventArgs e)
    {
      if (this.IsSpeakingChanged == null)
        return;
      this.IsSpeakingChanged(sender, e);
    }

    protected void OnUpdateSectionNavigation(object sender, SectionNavigationEventArgs e)
    {
      if (this.UpdateSectionNavigation == null)
        return;
      this.UpdateSectionNavigation(sender, e);
    }

    /// <summary>
    /// Merges redraw requests. An empty rectangle means the whole viewer; any other rectangle is
    /// merged into the pending region through Int32RectExt.Union. Calls made before the timer fires
    /// collapse into a single Render.
    /// </summary>
    protected void OnRedraw(Int32Rect dirtyRect)
    {
      if (this.fRedrawTimer == null)
      {
        this.fRedrawTimer = new DispatcherTimer(DispatcherPriority.Normal);
        this.fRedrawTimer.Tick += new EventHandler(this.OnDeferredRedraw);
        this.fRedrawTimer.Interval = TimeSpan.FromMilliseconds(1.0);
      }
      if (dirtyRect.IsEmpty)
      {
        this.fDirtyRect.X = 0;
        this.fDirtyRect.Y = 0;
        this.fDirtyRect.Width = (int)this.GetViewerWidth();
        this.fDirtyRect.Height = (int)this.GetViewerHeight();
      }
      else
        this.fDirtyRect = ((Int32Rect)ClassExtensions.Int32RectExt.Union(this.fDirtyRect, dirtyRect));
      // Once started, the timer keeps ticking until DoSetViewerSize stops it, so later calls only
      // add to fDirtyRect.
      if (this.fRedrawTimer.IsEnabled)
        return;
      this.fRedrawTimer.Start();
    }

    /// <summary>
    /// Renders the pending region and clears it, so ticks with nothing pending return at once.
    /// </summary>
    private void OnDeferredRedraw(object sender, EventArgs e)
    {
      if (this.fDirtyRect.IsEmpty)
        return;
      this.Render(this.fDirtyRect);
      this.fDirtyRect = Int32Rect.Empty;
    }

    protected void OnViewerLocationChanged(BookLocation loc)
    {
      if (this.ViewerLocationChanged == null)
        return;
      this.ViewerLocationChanged(this, loc);
    }

    protected void OnViewModeChanged()
    {
      if (this.ViewModeChanged == null)
        return;
      this.ViewModeChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Maps the subclass's scroll state onto WPF scroll bar settings: visible and enabled gives
    /// Visible, visible but disabled gives Disabled, and not visible gives Hidden. Offsets,
    /// viewport, extent and line size are then mirrored into the BookScroller.
    /// </summary>
    protected void OnScrollInfoChanged(ScrollInfo info)
    {
      if (info.VerticalScrollVisible && info.VerticalScrollEnabled)
        this.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
      else if (info.VerticalScrollVisible && !info.VerticalScrollEnabled)
        this.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
      else
        this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
      if (info.HorizontalScrollVisible && info.HorizontalScrollEnabled)
        this.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
      else if (info.HorizontalScrollVisible && !info.HorizontalScrollEnabled)
        this.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
      else
        this.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
      this.fBookImage.SetVerticalScrollInfo(info.VerticalOffset, info.ViewportHeight, info.ExtentHeight);
      this.fBookImage.SetHorizontalScrollInfo(info.HorizontalOffset, info.ViewportWidth, info.ExtentWidth);
      this.fBookImage.LineSize = info.LineSize;
    }

    /// <summary>
    /// Takes the vertical position first, but the horizontal position is applied first.
    /// </summary>
    protected void OnScrollChanged(float inVPos, float inHPos)
    {
      this.fBookImage.OnExternalHPosChange(inHPos);
      this.fBookImage.OnExternalVPosChange(inVPos);
    }

    /// <summary>
    /// A left press captures the mouse to the scroller so a drag keeps getting moves outside it. A
    /// middle press starts auto-scroll of a kind chosen by which scroll bars exist; with none, no
    /// auto-scroll is set but the cursor is still updated. Any other press cancels auto-scroll.
    /// </summary>
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
        Mouse.Capture(this.fBookImage);
      if (e.MiddleButton == MouseButtonState.Pressed)
      {
        if (this.fBookImage.HasVScrollBar && this.fBookImage.HasHScrollBar)
          this.SetAutoScroll(WScrollStamp.ScrollStampAll, this.fCurrentMousePoint);
        else if (this.fBookImage.HasVScrollBar)
          this.SetAutoScroll(WScrollStamp.ScrollStampVertical, this.fCurrentMousePoint);
        else if (this.fBookImage.HasHScrollBar)
          this.SetAutoScroll(WScrollStamp.ScrollStampHorizontal, this.fCurrentMousePoint);
        this.SetCursorForPoint(this.fCurrentMousePoint);
      }
      else
      {
        this.SetAutoScroll(WScrollStamp.ScrollStampNone, this.fCurrentMousePoint);
        this.SetCursorForPoint(this.fCurrentMousePoint);
      }
    }

    private void OnMouseMove(object sender, MouseEventArgs args)
    {
      // The position is tracked even during a drag, because AutomationText and auto-scroll read
      // it.
      this.fCurrentMousePoint = args.GetPosition(this.fBookImage);
      // While the left button is held, the cursor shape is left as it is.
      if (Mouse.LeftButton == MouseButtonState.Pressed)
        return;
      this.SetCursorForPoint(this.fCurrentMousePoint);
    }

    private void OnMouseUp(object sender, MouseButtonEventArgs e)
    {
      // Capture taken in OnMouseDown is released only when the left button is up.
      if (e.LeftButton != MouseButtonState.Released)
        return;
      Mouse.Capture(null);
    }

    protected void OnHScrollChanged(float inPos)
    {
      this.SetHScrollPos(inPos);
    }

    protected void OnVScrollChanged(float inPos)
    {
      this.SetVScrollPos(inPos);
    }

    protected void OnSelectionChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Plain text is always placed on the clipboard, and RTF only when it is non-empty. Passing
    /// true keeps the data after the application exits. Clipboard access can throw when another
    /// process holds the clipboard; such errors are logged, not rethrown.
    /// </summary>
    protected void OnCopyTextToClipboard(string inText, string inRtf)
    {
      try
      {
        DataObject data = new DataObject();
        data.SetData(DataFormats.Text, inText);
        if (!string.IsNullOrEmpty(inRtf))
          data.SetData(DataFormats.Rtf, inRtf);
        Clipboard.SetDataObject(data, true);
      }
      catch (Exception ex)
      {
        this.fLog.Error(ex);
      }
    }

    /// <summary>
    /// Needs both a loaded book and a SearchBook subscriber. The terms travel in the Smart field of
    /// WSearchTerms.
    /// </summary>
    protected void OnSearchForTerms(string inUrl, string inTerms)
    {
      if (this.Book == null)
        return;
      WSearchTerms searchTerms = new WSearchTerms()
      {
        Smart = inTerms
      };
      if (this.SearchBook == null)
        return;
      this.SearchBook(this, new SearchBookEventArgs(inUrl, searchTerms));
    }

    /// <summary>
    /// Offers the text, plus RTF when present, as a copy-only drag. DragDrop.DoDragDrop does not
    /// return until the drag ends.
    /// </summary>
    protected void OnDragSelection(string inText, string inRtf)
    {
      try
      {
        DataObject data = new DataObject();
        data.SetData(DataFormats.Text, inText);
        if (inRtf.Length > 0)
          data.SetData(DataFormats.Rtf, inRtf);
        DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
      }
      catch (Exception ex)
      {
        this.fLog.Error(ex);
      }
    }

    /// <summary>
    /// Builds a fresh menu on every opening from the subclass's WMenuItem tree at the cursor. The
    /// menu is attached to the scroller and opened at the mouse position.
    /// </summary>
    protected void OnContextMenuOpening(object sender, ContextMenuEventArgs args)
    {
      WMenuItem menuForPoint = this.GetContextualMenuForPoint(new Point() { X = args.CursorLeft, Y = args.CursorTop });
      var controlList = new List<Control>();
      this.AddItemsToContextMenu(menuForPoint.Children, controlList);
      ContextMenu contextMenu = new ContextMenu();
      this.fBookImage.ContextMenu = contextMenu;
      foreach (Control control in controlList)
        contextMenu.Items.Add(control);
      contextMenu.Opened += new RoutedEventHandler(this.ContextMenuOpened);
      contextMenu.Loaded += new RoutedEventHandler(this.ContextMenuLoaded);
      contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
      contextMenu.IsOpen = true;
    }

    /// <summary>
    /// Converts WMenuItem trees into WPF controls, recursing into submenus. A separator is added
    /// only after a command item since the last separator, so leading and repeated separators are
    /// dropped. For example, [sep, A, sep, sep, B] becomes [A, sep, B]. Only leaf command items
    /// allow a later separator, so [Sub, sep, A] becomes [Sub, A].
    /// </summary>
    private void AddItemsToContextMenu(IEnumerable<WMenuItem> items, ICollection<Control> menu)
    {
      bool canAddSeparator = false;
      foreach (WMenuItem wmenuItem in items)
      {
        if (wmenuItem.IsSeparator)
        {
          if (canAddSeparator)
          {
            menu.Add(new Separator());
            canAddSeparator = false;
          }
        }
        else if (wmenuItem.Children.Count > 0)
        {
          MenuItem menuItem = new MenuItem()
          {
            Header = wmenuItem.Label
          };
          List<Control> controlList = new List<Control>();
          this.AddItemsToContextMenu(wmenuItem.Children, controlList);
          foreach (Control control in controlList)
            menuItem.Items.Add(control);
          menu.Add(menuItem);
        }
        else
        {
          // Each leaf item runs through a MenuItemCommand wrapping its WMenuItem and shows the
          // item's checked state.
          MenuItem menuItem = new MenuItem()
          {
            Header = wmenuItem.Label,
            Command = new MenuItemCommand(wmenuItem),
            IsChecked = wmenuItem.IsChecked
          };
          // When the conversion gives null, the item has no icon.
          BitmapSource bitmapSource = ImageConvert.BitmapToBitmapSource(wmenuItem.Icon);
          if (bitmapSource != null)
          {
            Image image = new Image()
            {
              Source = bitmapSource
            };
            menuItem.Icon = image;
          }
          menu.Add(menuItem);
          canAddSeparator = true;
        }
      }
    }

    /// <summary>
    /// Puts keyboard focus on the first entry, but only when it is a MenuItem.
    /// </summary>
    private void ContextMenuOpened(object sender, RoutedEventArgs e)
    {
      if (!this.fBookImage.ContextMenu.HasItems)
        return;
      MenuItem element = this.fBookImage.ContextMenu.Items[0] as MenuItem;
      if (element == null)
        return;
      FocusManager.SetFocusedElement(this.fBookImage.ContextMenu, element);
    }

    /// <summary>
    /// Moves focus forward once the menu has loaded.
    /// </summary>
    private void ContextMenuLoaded(object sender, RoutedEventArgs e)
    {
      this.fBookImage.ContextMenu.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    /// <summary>
    /// Forwards the event and then requests a repaint of this control.
    /// </summary>
    protected void OnVisualChildrenChanged(object sender, RoutedEventArgs args)
    {
      if (this.VisualChildrenChanged != null)
        this.VisualChildrenChanged(sender, args);
      this.InvalidateVisual();
    }

    protected void OnActivateLink(XREFInfo xi)
    {
      if (this.ActivateLink == null)
        return;
      this.ActivateLink(this, xi);
    }

    protected void OnToolTipChanged(WToolTip tt)
    {
      if (this.ToolTipChanged == null)
        return;
      this.ToolTipChanged(this, tt);
    }

    protected virtual void OnLayoutChanged()
    {
    }

    /// <summary>
    /// Posts a confirmation dialog onto the application dispatcher, so the caller returns before
    /// the user answers. The annotation is deleted only when ShowDialog returns true; false or null
    /// leaves it alone.
    /// </summary>
    protected void OnShowNoteDeleteWarning(WAnnotation inAnnotation)
    {
      Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        MessageViewModel instance = IoC.Get<MessageViewModel>();
        instance.DisplayName = Bookshelf.Shell.Properties.Resources.DeleteHighlightTitle;
        instance.Description = Bookshelf.Shell.Properties.Resources.DeleteHighlightMessage;
        instance.Instruction = string.Empty;
        instance.AcceptText = Bookshelf.Shell.Properties.Resources.OK;
        instance.CancelText = Bookshelf.Shell.Properties.Resources.Cancel;
        instance.Image = this.fImageResource.SystemIconsQuestion;
        instance.ImageAltText = Bookshelf.Shell.Properties.Resources.QuestionIcon;
        if (IoC.Get<IWindowManager>().ShowDialog(instance, null, null) != true)
          return;
        inAnnotation.Delete();
        }));
    }

    /// <summary>
    /// Note editing goes through the event aggregator rather than a direct call.
    /// </summary>
    protected void OnViewEditNote(WAnnotation inAnnotation)
    {
      this.fEventAggregator.Publish(new ShowNoteEvent(inAnnotation));
    }

    /// <summary>
    /// Relays to subscribers whether the copy allowance has been exceeded; PrintDRMStateChanged
    /// works the same way for printing.
    /// </summary>
    protected void OnCopyDRMStateChanged(bool inExceeded)
    {
      if (this.CopyDRMStateChanged == null)
        return;
      this.CopyDRMStateChanged(inExceeded);
    }

    protected void OnPrintDRMStateChanged(bool inExceeded)
    {
      if (this.PrintDRMStateChanged == null)
        return;
      this.PrintDRMStateChanged(inExceeded);
    }

    /// <summary>
    /// Makes the BookScroller the scrolled content, makes the viewer a focusable tab stop, and
    /// wires the mouse and scroll handlers that Dispose removes. No bitmap exists until
    /// SetViewerSize runs.
    /// </summary>
    protected VBKViewerBase(ILogEx inLog, IEventAggregator inEventAggregator, ImageResource imageResource)
    {
      this.fBookImage = new BookScroller(this);
      this.fBitmap = null;
      this.fLog = inLog;
      this.fEventAggregator = inEventAggregator;
      this.fSurfacePtr = IntPtr.Zero;
      this.fBackLocations = new Stack<BookLocation>();
      this.fForwardLocations = new Stack<BookLocation>();
      this.fImageResource = imageResource;
      this.fTextToSpeech = new WTextToSpeech();
      this.fTextToSpeech.IsSpeakingChanged += new EventHandler(this.OnIsSpeakingChanged);
      this.fCurrentMousePoint = new Point(0.0, 0.0);
      this.Focusable = true;
      this.SetValue(KeyboardNavigation.IsTabStopProperty, true);
      this.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
      this.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
      this.Content = this.fBookImage;
      this.CanContentScroll = true;
      this.fBookImage.MouseDown += new MouseButtonEventHandler(this.OnMouseDown);
      this.fBookImage.MouseMove += new MouseEventHandler(this.OnMouseMove);
      this.fBookImage.MouseUp += new MouseButtonEventHandler(this.OnMouseUp);
      this.fBookImage.OnSetHPos += new BookScroller.SetPosHandler(this.OnHScrollChanged);
      this.fBookImage.OnSetVPos += new BookScroller.SetPosHandler(this.OnVScrollChanged);
    }

    /// <summary>
    /// Paragraph text under the last known mouse position.
    /// </summary>
    public string AutomationText
    {
      get
      {
        return this.GetAutomationText(this.fCurrentMousePoint, WTextUnit.Paragraph);
      }
    }

    /// <summary>
    /// The base step stops speech, so an override that does not call base leaves speech running
    /// across navigation.
    /// </summary>
    protected virtual void DoGoToBookLocation(BookLocation loc)
    {
      this.StopSpeak();
    }

    /// <summary>
    /// The default texts below are shown to users by viewers that do not override these methods.
    /// </summary>
    protected virtual string GetAutomationText(Point inPosition, WTextUnit unit)
    {
      return "Automation not implemented for this book viewer.";
    }

    protected virtual string GetVisibleText()
    {
      return "Automation not implemented for this book viewer.";
    }

    protected virtual string GetCaretText()
    {
      return "Automation not implemented for this book viewer.";
    }

    protected virtual string GetSelectedText(bool inLimitByCopyDRM, bool inIncludeAttribution)
    {
      return "Selected text not implemented for this book viewer.";
    }

    protected abstract ViewerModeType GetViewerMode();

    protected abstract void SetViewerMode(ViewerModeType mode);

    protected abstract System.Windows.Automation.Peers.AutomationPeer CreateAutomationPeer();

    protected abstract void Update(Int32Rect dirtyRect);

    protected abstract void ReleaseSurface();

    protected abstract void SetVScrollPos(float inPos);

    protected abstract void SetHScrollPos(float inPos);

    protected abstract void SetCursorForPoint(Point p);

    protected abstract void SetAutoScroll(WScrollStamp kind, Point loc);

    /// <summary>
    /// Explicit interface event that forwards to FrameworkElement.Loaded.
    /// </summary>
    event RoutedEventHandler IBookViewer.Loaded
    {
      add
      {
        this.Loaded += value;
      }
      remove
      {
        this.Loaded -= value;
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // SetViewerSize reads this presenter's size, so it depends on this lookup succeeding.
      this.fPresenter = this.GetTemplateChild("PART_ScrollContentPresenter") as ScrollContentPresenter;
      if (this.fPresenter == null)
        this.fLog.Error("VBKViewerBase::OnApplyTemplate failed to get scroll presenter.");
    }

    /// <summary>
    /// Stops any pending deferred redraw and renders the full new size at once, so the new bitmap
    /// is never shown empty.
    /// </summary>
    protected virtual void DoSetViewerSize(int scaledWidth, int scaledHeight, double scaleX, double scaleY)
    {
      if (this.fRedrawTimer != null && this.fRedrawTimer.IsEnabled)
        this.fRedrawTimer.Stop();
      this.fDirtyRect.X = 0;
      this.fDirtyRect.Y = 0;
      this.fDirtyRect.Width = scaledWidth;
      this.fDirtyRect.Height = scaledHeight;
      this.Render(this.fDirtyRect);
    }

    /// <summary>
    /// Skips rendering when there is no bitmap or dispatcher, or when the subclass is not ready.
    /// Off the bitmap's thread, it calls itself again synchronously through that dispatcher. The
    /// dirty rectangle is clipped to the bitmap, Update fills the surface, and the clipped area is
    /// copied.
    /// </summary>
    protected virtual void Render(Int32Rect dirtyRect)
    {
      if (this.fBitmap == null || this.fBitmap.Dispatcher == null || !this.ReadyToRender())
        return;
      if (this.fBitmap.Dispatcher.CheckAccess())
      {
        Int32Rect clippedRect = (Int32Rect) ClassExtensions.Int32RectExt.Intersection(dirtyRect, new Int32Rect(0, 0, this.fBitmap.PixelWidth, this.fBitmap.PixelHeight));
        if (clippedRect.IsEmpty)
          return;
        this.Update(clippedRect);
        if (this.fSurfacePtr == IntPtr.Zero)
          return;
        // The surface is laid out like the whole bitmap. For example, 1200 pixels at 4 bytes is
        // 4800 bytes per row; with 1000 rows the size is 4,800,000, and 4,800,000 / 1000 gives a
        // stride of 4800.
        int stride = this.fSurfaceSize / this.fBitmap.PixelHeight;
        // Copies the clipped area from the same position in the surface to the same position in
        // the bitmap.
        this.fBitmap.WritePixels(clippedRect, this.fSurfacePtr, this.fSurfaceSize, stride, clippedRect.X, clippedRect.Y);
        this.ReleaseSurface();
      }
      else
        this.fBitmap.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => this.Render(dirtyRect)));
    }

    /// <summary>
    /// Subclasses override this to hold off rendering until their content exists.
    /// </summary>
    protected virtual bool ReadyToRender()
    {
      return true;
    }
  }
}
