/*
 * Shows a figure image in a scroll viewer that can be panned by dragging with the mouse, with an
 * optional caption rendered as HTML in a WebBrowser below it. Each ImageViewModel set as
 * DataContext gets a rebuilt caption browser, is given the viewer's size as its fit dimensions,
 * and is watched for ShowCaption changes, which collapse or restore the caption row. The browser
 * is created lazily, only when the model has a caption, and is disposed when the host window
 * closes.
 */
namespace Bookshelf.Shell.Views
{
  using System;
  using System.ComponentModel;
  using System.Text;
  using System.Windows;
  using System.Windows.Automation.Peers;
  using System.Windows.Controls;
  using System.Windows.Input;

  using Caliburn.Micro;
  using Core.Interfaces;
  using ViewModels;

  /// <summary>
  /// Interaction logic for ImageContentView.xaml
  /// </summary>
  public partial class ImageContentView : UserControl
  {
    /// <summary>
    /// Services resolved from the Caliburn.Micro IoC container in the constructor.
    /// </summary>
    private readonly ILogEx fLog;
    private readonly IEventAggregator fEventAggregator;
    private readonly ImageResource fImageResource;
    /// <summary>
    /// Used to collapse the caption row to zero height when the caption is hidden.
    /// </summary>
    private readonly GridLength fZeroLength = new GridLength(0.0);
    /// <summary>
    /// Caption row height to restore when the caption is shown again; it starts at 100 pixels and
    /// is refreshed from the row each time the caption is hidden, so a height set with the splitter
    /// survives a hide and show.
    /// </summary>
    private GridLength fCurrentValue = new GridLength(100.0);

    /// <summary>
    /// Pointer position and scroll offsets taken on mouse down; each move measures from these, not
    /// from the previous move.
    /// </summary>
    private Point fMouseDragStart;
    private Point fScrollStartOffset;
    /// <summary>
    /// Hosts the caption inside fCaptionBorder; null while there is no caption or after disposal,
    /// and InitBookView builds one only while it is null.
    /// </summary>
    private WebBrowser fBookHost;
    /// <summary>
    /// Loaded can fire again when the control re-enters the visual tree; this flag limits the setup
    /// in OnLoaded to the first time.
    /// </summary>
    private bool fLoading;

    /// <summary>
    /// Initializes a new instance of the ImageContentView class.
    /// </summary>
    public ImageContentView()
    {
      this.InitializeComponent();

      this.fLog = IoC.Get<ILogEx>();
      this.fEventAggregator = IoC.Get<IEventAggregator>();
      this.fImageResource = IoC.Get<ImageResource>();
      
      this.DataContextChanged += this.OnDataContextChanged;

      // These three handlers and the browser are released in OnParentWindowClosed.
      this.fScrollView.SizeChanged += this.OnScrollViewSizeChanged;
      this.fImage.PreviewMouseDown += this.OnImagePreviewMouseDown;
      this.fImage.PreviewMouseMove += this.OnImagePreviewMouseMove;
      this.fImage.PreviewMouseUp += this.OnImagePreviewMouseUp;

      this.fLoading = true;
      this.Loaded += this.OnLoaded;
    }

    private void CheckCaptionVisible()
    {
      ImageViewModel vm = this.DataContext as ImageViewModel;
      if (vm == null)
      {
        return;
      }

      if (vm.ShowCaption)
      {
        // A MinHeight of 50 keeps a visible caption from being dragged smaller; on hide it drops
        // to 0 so the row can reach zero height.
        this.fCaptionRow.Height = this.fCurrentValue;
        this.fCaptionRow.MinHeight = 50.0;
        this.fCaptionSplitter.Visibility = Visibility.Visible;
        this.fCaptionBorder.Visibility = Visibility.Visible;
      }
      else
      {
        // Save the current, possibly user-resized, height before collapsing so that showing the
        // caption restores it.
        this.fCurrentValue = this.fCaptionRow.Height;
        this.fCaptionRow.MinHeight = 0.0;
        this.fCaptionRow.Height = this.fZeroLength;
        this.fCaptionSplitter.Visibility = Visibility.Collapsed;
        this.fCaptionBorder.Visibility = Visibility.Collapsed;
      }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (this.fLoading)
      {
        this.fLoading = false;

        // Returns at once if OnDataContextChanged already built the browser.
        this.InitBookView();

        Window hostWindow = Window.GetWindow(this);
        if (hostWindow != null)
        {
          // Hookup for parent window closed message to perform any cleanup necessary
          hostWindow.Closed += this.OnParentWindowClosed;
        }
      }
    }

    private void OnParentWindowClosed(object sender, EventArgs e)
    {
      if (this.fBookHost != null)
      {
        this.fBookHost.Dispose();
        this.fBookHost = null;
      }

      this.fScrollView.SizeChanged -= this.OnScrollViewSizeChanged;
      this.fImage.PreviewMouseDown -= this.OnImagePreviewMouseDown;
      this.fImage.PreviewMouseMove -= this.OnImagePreviewMouseMove;
      this.fImage.PreviewMouseUp -= this.OnImagePreviewMouseUp;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      ImageViewModel vm = this.DataContext as ImageViewModel;
      // A null or non-ImageViewModel context only unsubscribes from the previous model; the
      // caption browser is left in place.
      if (vm == null)
      {
        vm = e.OldValue as ImageViewModel;
        if (vm != null)
        {
          vm.PropertyChanged -= this.OnPropertyChanged;
        }

        return;
      }

      // InitBookView returns early while a browser exists, so the old one is detached and disposed
      // first to let the caption be rebuilt for the new figure.
      if (this.fBookHost != null)
      {
        this.fCaptionBorder.Child = null;
        this.fBookHost.Dispose();
        this.fBookHost = null;
      }

      this.InitBookView();

      // Seeds the fit size from the current viewport, which is 0 before the first layout; later
      // resizes are pushed by OnScrollViewSizeChanged.
      vm.FitHeight = this.fScrollView.ActualHeight;
      vm.FitWidth = this.fScrollView.ActualWidth;

      this.CheckCaptionVisible();
      vm.PropertyChanged += this.OnPropertyChanged;
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("ShowCaption"))
      {
        this.CheckCaptionVisible();
      }
    }

    private void OnScrollViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
      ImageViewModel vm = this.DataContext as ImageViewModel;
      if (vm == null)
      {
        return;
      }

      vm.FitHeight = this.fScrollView.ActualHeight;
      vm.FitWidth = this.fScrollView.ActualWidth;
    }

    private void InitBookView()
    {
      if (this.fBookHost != null)
      {
        return;
      }

      ImageViewModel vm = this.DataContext as ImageViewModel;
      if ((vm == null) || (!vm.HasCaption))
      {
        return;
      }

      this.fBookHost = new WebBrowser();

      StringBuilder sb = new StringBuilder();
      sb.Append("<html>");
      sb.Append("<head>");
      sb.Append("<meta charset=\"UTF-8\"/>");
      // The base element makes relative links and images in the caption resolve against the
      // figure's URL; Escape turns characters such as ampersands and quotes into entities so the
      // attribute stays well formed.
      sb.Append("<base href=\"" + System.Security.SecurityElement.Escape(vm.Figure.URL) + "\"/>");
      sb.Append("</head>");
      sb.Append("<body>");
      sb.Append("</body>");
      sb.Append("</html>");

      System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
      // With no resolver, no external DTDs or entities are fetched while parsing.
      xdoc.XmlResolver = null;
      xdoc.LoadXml(sb.ToString());

      if (vm.Figure.HasCaptionHTML())
      {
        System.Xml.XmlDocument captionDoc = new System.Xml.XmlDocument();
        captionDoc.XmlResolver = null;
        // CaptionHTML must be well-formed XML, as LoadXml throws otherwise; only the children of
        // its root element are copied into the body.
        captionDoc.LoadXml(vm.Figure.CaptionHTML);
        System.Xml.XmlElement captionRoot = captionDoc.DocumentElement;

        xdoc.GetElementsByTagName("body")[0].InnerXml = captionRoot.InnerXml;
      }
      else
      {
        // Setting InnerText escapes the plain caption, so any markup characters in it appear as
        // text.
        xdoc.GetElementsByTagName("body")[0].InnerText = vm.Figure.Caption;
      }

      this.fBookHost.NavigateToString(xdoc.InnerXml);
      this.fCaptionBorder.Child = this.fBookHost; 
    }

    private void OnImagePreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      this.fMouseDragStart = e.GetPosition(this.fScrollView);

      this.fScrollStartOffset.X = this.fScrollView.HorizontalOffset;
      this.fScrollStartOffset.Y = this.fScrollView.VerticalOffset;

      if (this.fImage != null)
      {
        // ScrollAll is shown only when the image is larger than the viewport in either direction,
        // that is, when there is something to pan.
        this.fImage.Cursor = ((this.fScrollView.ExtentWidth > this.fScrollView.ViewportWidth) || (this.fScrollView.ExtentHeight > this.fScrollView.ViewportHeight)) ? System.Windows.Input.Cursors.ScrollAll : System.Windows.Input.Cursors.Arrow;

        // Capture keeps move and up events arriving even when the pointer leaves the image during
        // a drag.
        this.fImage.CaptureMouse();
      }
    }

    private void OnImagePreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (this.fImage == null)
      {
        return;
      }

      if (this.fImage.IsMouseCaptured)
      {
        Point mouseDragCurrent = e.GetPosition(this.fScrollView);

        // Both branches compute start minus current: dragging from X 100 to 130 gives -30, so a
        // start offset of 50 scrolls to 20 and the content follows the pointer.
        Point delta = new Point(mouseDragCurrent.X > this.fMouseDragStart.X ? -(mouseDragCurrent.X - this.fMouseDragStart.X) : (this.fMouseDragStart.X - mouseDragCurrent.X),
          mouseDragCurrent.Y > this.fMouseDragStart.Y ? -(mouseDragCurrent.Y - this.fMouseDragStart.Y) : (this.fMouseDragStart.Y - mouseDragCurrent.Y));

        this.fScrollView.ScrollToHorizontalOffset(this.fScrollStartOffset.X + delta.X);
        this.fScrollView.ScrollToVerticalOffset(this.fScrollStartOffset.Y + delta.Y);
      }
    }

    private void OnImagePreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      if (this.fImage == null)
      {
        return;
      }

      if (this.fImage.IsMouseCaptured)
      {
        this.fImage.Cursor = Cursors.Arrow;
        this.fImage.ReleaseMouseCapture();
      }
    }

    /// <summary>
    /// Copy and Select All are always reported disabled here, and their executed handlers do
    /// nothing.
    /// </summary>
    private void CopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
    }

    private void SelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
    }

    private void ApplicationCommandsCopy(object sender, ExecutedRoutedEventArgs e)
    {
      // Do nothing
    }

    private void ApplicationCommandsSelectAll(object sender, ExecutedRoutedEventArgs e)
    {
      // Do nothing
    }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return new ImageContentViewAutomationPeer(this);
    }
  }

  /// <summary>
  /// Exposes the view to UI Automation as a Pane with a fixed class name; returning false from both
  /// element checks leaves it out of the control and content views of the automation tree.
  /// </summary>
  public class ImageContentViewAutomationPeer : FrameworkElementAutomationPeer
  {
    public ImageContentViewAutomationPeer(ImageContentView control)
        : base(control)
    {

    }

    protected override string GetClassNameCore()
    {
      return "ImageContentView";
    }

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
      return AutomationControlType.Pane;
    }

    protected override bool IsContentElementCore()
    {
      return false;
    }

    protected override bool IsControlElementCore()
    {
      return false;
    }
  }
}
