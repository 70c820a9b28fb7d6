/*
 * Drives print preview and printing of an EPUB page range, and builds the book's
 * table-of-contents, section and search trees. EPUBPrintBrowserViewModel exposes the range fields
 * the dialog binds to, and each accepted edit goes through SyncFields, which clears the error,
 * raises change notices and calls EPUBPrintHelper.Update. When the chooser reports the preview as
 * stale, the helper runs GetPrintData for the from and to labels. It turns the returned page URLs
 * into an XHTML page of images and navigates the browser to the URL the chooser makes from it. The
 * range properties all read the chooser that the helper creates in Init, so they need the
 * two-argument constructor and a successful Init first. EPUBPrintChooserViewModel is the dialog
 * screen around that browser model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Awesomium.Core;
using Awesomium.Windows.Controls;
using Bookshelf.Base;
using Bookshelf.Shell.Browser;
using Bookshelf.Shell.Properties;
using System.Xml;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;
using Bookshelf.Shell.Tasks;

namespace Bookshelf.Shell.ViewModels
{
	/// <summary>
	/// Forwards every range field to the helper's chooser and republishes change notices so the
	/// bound controls refresh together.
	/// </summary>
	public class EPUBPrintBrowserViewModel : BrowserViewModel, IHandle<PageRequestEvent>
	{
		IEventAggregator fEventAggregator;
		/// <summary>
		/// Zoom pushed onto each browser assigned through Browser; 100 unless the factory
		/// constructor supplies another value.
		/// </summary>
		readonly int fZoom;
		bool fIsFixedLayout;
		/// <summary>
		/// Null after the one-argument constructor; Init, Update and Deactivate then return early,
		/// while Print and the range properties dereference it.
		/// </summary>
		EPUBPrintHelper fHelper;
		ReadOnlyCollection<string> fPages;
		string fErrorMessage;

		/// <summary>
		/// Builds without a helper, so this instance has no chooser; subscribing lets Handle
		/// receive PageRequestEvent messages.
		/// </summary>
		public EPUBPrintBrowserViewModel(IEventAggregator eventAggregator)
		{
			IsBookView = true;
			fEventAggregator = eventAggregator;
			fEventAggregator.Subscribe(this);
			fZoom = 100;
			fHelper = null;
			fIsFixedLayout = false;
		}

		/// <summary>
		/// Used through Factory; creates the helper and resyncs the fields whenever it reports that
		/// the print limits changed.
		/// </summary>
		public EPUBPrintBrowserViewModel(IEventAggregator eventAggregator, bool inIsFixedLayout, int inZoom)
		{
			IsBookView = true;
			fEventAggregator = eventAggregator;
			fEventAggregator.Subscribe(this);
			fZoom = inZoom;
			fIsFixedLayout = inIsFixedLayout;
			fHelper = new EPUBPrintHelper();
			fHelper.PrintLimitsChanged += OnPrintLimitsChanged;
		}

		public override IBrowser Browser
		{
			get
			{
				return base.Browser;
			}
			set
			{
				// Zoom is applied before the base assignment, and the helper gets the same browser
				// to navigate and print with.
				value.Zoom = fZoom;
				base.Browser = value;
				if (fHelper != null)
				{
					fHelper.Browser = value;
				}
			}
		}

		public UIElement PreviewControl
		{
			get { return fHelper.PreviewControl; }
		}

		public WEPUBPrintRangeChooser Chooser
		{
			get { return fHelper.Chooser; }
		}

		public WEPUBBook Book
		{
			get { return fHelper.Book; }
		}

		public string FromPage
		{
			get
			{
				return Chooser.FromPage;
			}
			set
			{
				// Null is ignored. An unchanged trimmed label returns early only while no error is
				// shown, so re-entering the current label after an error is revalidated and clears
				// the error through SyncFields. An invalid label leaves the chooser as it was and
				// only sets ErrorMessage.
				if (value == null) { return; }
				string newValue = value.Trim();
				if (Chooser.FromPage.Equals(newValue) && HasError == false) { return; }
				string message;
				if (Chooser.ValidatePageLabel(newValue, out message))
				{
					Chooser.FromPage = newValue;
					SyncFields();
				}
				else
				{
					ErrorMessage = message;
				}
			}
		}

		public int FromIndex { get { return Chooser.FromIndex; } }

		public string ToPage
		{
			get
			{
				return Chooser.ToPage;
			}
			set
			{
				// Same rules as FromPage, applied to the end label.
				if (value == null) { return; }
				string newValue = value.Trim();
				if (Chooser.ToPage.Equals(newValue) && HasError == false) { return; }
				string message;
				if (Chooser.ValidatePageLabel(newValue, out message))
				{
					Chooser.ToPage = newValue;
					SyncFields();
				}
				else
				{
					ErrorMessage = message;
				}
			}
		}

		public int ToIndex { get { return Chooser.ToIndex; } }

		public int NumberOfPages
		{
			get
			{
				return Chooser.NumberOfPages;
			}
			set
			{
				// Unlike the label setters, an unchanged count returns even while an error is
				// shown. A new count is validated as invariant-culture text, so 12 is checked as
				// "12" whatever the user's number format.
				if (value == Chooser.NumberOfPages) { return; }
				string newValue = value.ToString(CultureInfo.InvariantCulture);
				string message;
				if (Chooser.ValidateNumberOfPages(newValue, out message))
				{
					Chooser.NumberOfPages = value;
					SyncFields();
				}
				else
				{
					ErrorMessage = message;
				}
			}
		}

		public ReadOnlyCollection<string> Pages
		{
			get
			{
				// Built on first read and never reset here, so it reflects the chooser's page list
				// at that moment.
				if (fPages == null)
				{
					List<string> pageList = Chooser.PageList.Cast<string>().ToList();
					fPages = new System.Collections.ObjectModel.ReadOnlyCollection<string>(pageList);
				}
				return fPages;
			}
		}

		public int PageCount
		{
			get
			{
				return Pages.Count;
			}
		}

		public int MaxPages
		{
			get
			{
				// IndexMax is zero-based, so a last index of 299 gives 300; when there is a page
				// limit, it replaces that value outright.
				int maxPages = Chooser.IndexMax + 1;
				if (Chooser.HasPageLimit)
				{
					maxPages = Chooser.PageLimit;
				}
				return maxPages;
			}
		}

		public bool CanPrintSelection { get { return Chooser.CanPrintSelection; } }

		public bool PrintSelection
		{
			get { return Chooser.PrintSelection; }
			set
			{
				if (Chooser.PrintSelection != value)
				{
					Chooser.PrintSelection = value;
					// PrintSelection is notified here because SyncFields doesn't include it.
					NotifyOfPropertyChange(() => PrintSelection);
					SyncFields();
				}
			}
		}

		public bool HasPageLimit { get { return Chooser.HasPageLimit; } }

		public string DRMLabel
		{
			get
			{
				string drmLabel = string.Empty;
				// Empty without a limit; a limit of 1 uses the singular text, and any other limit,
				// such as 20, is formatted into the plural text.
				if (Chooser.HasPageLimit)
				{
					drmLabel = Chooser.PageLimit == 1
					? Properties.Resources.PrintDRMLimit1
					: string.Format(
						Properties.Resources.PrintDRMLimit2,
						Chooser.PageLimit);
				}
				return drmLabel;
			}
		}

		public string PrintJobSizeWarning { get { return Properties.Resources.PrintJobSizeWarning; } }

		public string PrintManagerLabel
		{
			get
			{
				string label = string.Empty;
				// Nonempty only when the chooser forbids printing.
				if (Chooser.CanPrint == false)
				{
					return Properties.Resources.PrintManagerLimit1;
				}
				return label;
			}
		}

		public bool HasError
		{
			get
			{
				// ErrorMessage never returns null, so this is a plain emptiness test.
				return !ErrorMessage.Equals(string.Empty);
			}
		}

		public string ErrorMessage
		{
			get
			{
				return fErrorMessage ?? string.Empty;
			}
			private set
			{
				// Null is ignored, and an equal value raises nothing. A change also notifies
				// HasError and CanPrint because both read this message. SyncFields clears an error
				// by setting it to empty.
				if (value != null && !value.Equals(fErrorMessage))
				{
					fErrorMessage = value;
					NotifyOfPropertyChange(() => ErrorMessage);
					NotifyOfPropertyChange(() => HasError);
					NotifyOfPropertyChange(() => CanPrint);
				}
			}
		}

		public bool CanPrint
		{
			get
			{
				// Printing needs both the chooser's permission and no pending range error.
				return Chooser.CanPrint && HasError == false;
			}
		}

		public bool RequiresAdditionalScreening
		{
			get
			{
				return Chooser.RequireAdditionalScreening;
			}
		}

		/// <summary>
		/// Returns false when there is no helper, or when the helper gets no print info.
		/// </summary>
		public virtual bool Init(List<EPUBScriptBridge> bookScriptBridgeList, WEPUBBook book, string docUrl)
		{
			if (fHelper == null)
			{
				return false;
			}
			return fHelper.Init(bookScriptBridgeList, book, docUrl);
		}

		public virtual void Deactivate()
		{
			if (fHelper == null) { return; }
			fHelper.Deactivate();
		}

		/// <summary>
		/// Returns true only when the trimmed label differs from the current one and fails
		/// validation, after recording the message. Unlike the ToPage setter, a valid label is not
		/// stored.
		/// </summary>
		public bool ValidateToPage(string value)
		{
			string newValue = value.Trim();
			if (Chooser.ToPage.Equals(newValue) == false)
			{
				string message;
				if (Chooser.ValidatePageLabel(newValue, out message) == false)
				{
					ErrorMessage = message;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same as ValidateToPage, compared against the start label.
		/// </summary>
		public bool ValidateFromPage(string value)
		{
			string newValue = value.Trim();
			if (Chooser.FromPage.Equals(newValue) == false)
			{
				string message;
				if (Chooser.ValidatePageLabel(newValue, out message) == false)
				{
					ErrorMessage = message;
					return true;
				}
			}
			return false;
		}

		public virtual void Update()
		{
			if (fHelper == null) { return; }
			fHelper.Update();
		}

		/// <summary>
		/// Base handling runs first and a cancel from it ends the method. Script and empty links
		/// pass through untouched. A non-book http or https link ending in htm, html or xhtml is
		/// cancelled, while one ending in pdf is not. Every request reaching the end gets the book
		/// attached, including cancelled ones.
		/// </summary>
		protected override void PageRequest(object sender, PageRequestEventArgs e)
		{
			base.PageRequest(sender, e);

			if (e.Cancel) { return; }

			string link = e.Uri.AbsoluteUri;
			if (string.IsNullOrEmpty(link) || link.StartsWith("javascript", StringComparison.InvariantCultureIgnoreCase)) { return; }

			if (WEPUBBook.IsEPUBURL(link) == false)
			{
				if (link.StartsWith("http:") || link.StartsWith("https:"))
				{
					if (link.EndsWith("htm") || link.EndsWith("html") || link.EndsWith("xhtml"))
					{
						e.Cancel = true;
					}
				}
			}

			e.Book = Book;
		}

		void SyncFields()
		{
			// The error is cleared before the notices so that CanPrint and HasError read the new
			// state. Update then rebuilds the preview only if the chooser says it is stale.
			ErrorMessage = string.Empty;
			NotifyOfPropertyChange(() => MaxPages);
			NotifyOfPropertyChange(() => FromPage);
			NotifyOfPropertyChange(() => ToPage);
			NotifyOfPropertyChange(() => NumberOfPages);
			NotifyOfPropertyChange(() => CanPrint);
			NotifyOfPropertyChange(() => DRMLabel);
			NotifyOfPropertyChange(() => PrintManagerLabel);
			Update();
		}

		public void Print()
		{
			fHelper.Print();
		}

		public void Handle(PageRequestEvent message)
		{
			// Serves only an Awesomium browser. The message becomes PageRequestEventArgs, goes
			// through the browser's page-request notification, and the book, cancel flag and
			// navigation flag that result are copied back onto the message.
			if (Browser != null && Browser.IsAwesomium)
			{
				AweWebBrowser browser = Browser as AweWebBrowser;
				if (browser != null)
				{
					PageRequestEventArgs e = new PageRequestEventArgs(message.URL);
					e.IsNavigation = message.IsNavigation;
					browser.NotifyPageRequest(e);
					message.Book = e.Book;
					message.Cancel = e.Cancel;
					message.IsNavigation = e.IsNavigation;
				}
			}
		}

		void OnPrintLimitsChanged(object sender, EventArgs args)
		{
			SyncFields();
		}

		/// <summary>
		/// Resolved from the container to build the printing form of this view model with a layout
		/// flag and zoom.
		/// </summary>
		public delegate EPUBPrintBrowserViewModel Factory(bool inIsFixedLayout, int inZoom);
	}

	/// <summary>
	/// Owns the range chooser and the background fetch of page images, and drives the browser that
	/// shows and prints them.
	/// </summary>
	class EPUBPrintHelper
	{
		protected ILogEx fLog;
		protected EPUBScriptBridge fBookScriptBridge;
		/// <summary>
		/// Receives the generated XHTML when a fetch completes; Init sets it to UpdateWithPrintXML.
		/// </summary>
		protected Action<string> fPrintXMLCallback;
		/// <summary>
		/// Replaced by each GetPrintXMLForPageRange call; Print checks its IsBusy, so Print relies
		/// on an Update having started a fetch.
		/// </summary>
		protected GetPrintData fGetPrintDataTask;
		protected string fPrintXML;
		protected bool fIsWaitingToPrint;
		/// <summary>
		/// Guards the busy check and the PageReady hookup in Print.
		/// </summary>
		protected object fLock;

		public EPUBPrintHelper()
		{
			fLog = IoC.Get<ILogEx>();
			fIsWaitingToPrint = false;
			fLock = new object();
		}

		public WEPUBPrintRangeChooser Chooser { get; protected set; }
		public WEPUBBook Book { get; protected set; }

		public IBrowser Browser { get; set; }
		public UIElement PreviewControl { get { return Browser.ControlElement; } }

		public bool Init(List<EPUBScriptBridge> bookScriptBridgeList, WEPUBBook book, string docUrl)
		{
			// Only the first bridge is asked for print info. Without it, Init returns false before
			// a chooser exists, leaving Chooser null.
			Book = book;

			WPrintInfo printInfo = bookScriptBridgeList[0].GetPrintInfo();

			if (printInfo == null)
			{
				return false;
			}

			Chooser = new WEPUBPrintRangeChooser(printInfo, book, docUrl);
			// Chooser limit changes are relayed to PrintLimitsChanged, and fetch results are
			// routed to UpdateWithPrintXML.
			Chooser.PrintLimitsChanged += OnPrintLimitsChanged;
			SetPrintXMLCallback(UpdateWithPrintXML);
			return true;
		}

		protected void UpdateWithPrintXML(string xml)
		{
			if (Chooser == null) { return; }
			// Blank XML skips navigation, but the refresh flag is cleared either way, so an empty
			// result still counts as refreshed.
			if (string.IsNullOrWhiteSpace(xml) == false)
			{
				// The chooser turns the XML into a loadable URL, and the browser shows the page
				// images as the preview.
				string loadUrl = Chooser.LoadXML(xml);
				IoC.Get<ILogEx>().Light("Print url is: {0}", loadUrl);
				Browser.Navigate(loadUrl);
			}
			Chooser.ClearWebViewRefreshFlag();
		}

		protected void DoPrint()
		{
			Browser.Print();
		}

		public void Print()
		{
			// Print jobs will not have records until the spread processor has finished rendering. We
			// should wait for it to be done, if it is busy. In practice, it wouldn't take this long to
			// render.
			lock (fLock)
			{
				// While a fetch runs, printing is deferred to the browser's next PageReady;
				// otherwise it prints at once.
				if (fGetPrintDataTask.IsBusy)
				{
					fIsWaitingToPrint = true;
					Browser.PageReady += OnPrintPagesReady;
				}
				else
				{
					DoPrint();
				}
			}
		}

		protected void OnPrintPagesReady(object sender, EventArgs args)
		{
			// Unhooks itself first, so a later PageReady doesn't print a second time.
			Browser.PageReady -= OnPrintPagesReady;
			fIsWaitingToPrint = false;
			DoPrint();
		}

		public void Update()
		{
			// Without a chooser, or while the preview is current, no fetch starts.
			if (Chooser == null || Chooser.WebViewNeedsRefresh() == false) { return; }

			// Assume that the browser has chosen to be on the designated pages.
			GetPrintXMLForPageRange(Chooser.FromPage, Chooser.ToPage);
		}

		public void Deactivate()
		{
		}

		public event EventHandler PrintLimitsChanged;
		protected void OnPrintLimitsChanged(object sender, EventArgs args)
		{
			// Relays the chooser's notice with this helper as sender.
			PrintLimitsChanged(this, args);
		}

		protected void SetPrintXMLCallback(Action<string> printXMLCallback)
		{
			fPrintXMLCallback = printXMLCallback;
		}

		/// <summary>
		/// Caches the XML in fPrintXML, then hands it to the callback if one is set.
		/// </summary>
		protected void OnGetDataComplete(object sender, EventArgs args)
		{
			fPrintXML = GeneratePrintXmlFromData(fGetPrintDataTask.PageUrls);
			if (fPrintXMLCallback != null)
			{
				fPrintXMLCallback(fPrintXML);
			}
		}

		/// <summary>
		/// Builds a standalone XHTML document with one img per URL in list order, each in its own
		/// div. Two URLs give a body with two div/img pairs, and an empty list gives an empty
		/// string.
		/// </summary>
		protected string GeneratePrintXmlFromData(IList<string> data)
		{
			string printXml = string.Empty;

			if (data.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Encoding = Encoding.UTF8;

				// Writing to a StringBuilder makes the declaration name utf-16, which the later
				// replace rewrites.
				XmlWriter writer = XmlWriter.Create(sb, settings);
				writer.WriteStartDocument(true);
				writer.WriteStartElement("html", "http://www.w3.org/1999/xhtml");
				writer.WriteStartElement("body");

				foreach (string image in data)
				{
					// DRM is enforced on images; do not remove divs
					writer.WriteStartElement("div");
					writer.WriteStartElement("img");
					writer.WriteAttributeString("src", image);
					writer.WriteEndElement(); // img
					writer.WriteEndElement(); // div
				}

				writer.WriteEndElement(); // body
				writer.WriteEndElement(); // html
				writer.WriteEndDocument();

				// Flushed before reading the builder, so buffered output isn't lost.
				writer.Flush();
				printXml = sb.ToString();
			}

			// To support Asian Languages, XML needs to be encoded in UTF-8
			printXml = printXml.Replace("utf-16", "utf-8");

			return printXml;
		}

		/// <summary>
		/// Each call creates a new task, subscribes to its completion and starts it asynchronously.
		/// Errors while creating or starting it are logged and swallowed, so no callback follows.
		/// </summary>
		protected void GetPrintXMLForPageRange(string inFromLabel, string inToLabel)
		{
			try
			{
				fGetPrintDataTask = new GetPrintData(fLog,
													 Book.ISBN,
													 inFromLabel,
													 inToLabel);
				fGetPrintDataTask.Completed += OnGetDataComplete;
				fGetPrintDataTask.RunAsync();
			}
			catch (Exception e)
			{
				string message = string.Format("Could not get print xml for selection: {0}", e.Message);
				fLog.Error(message);
			}
		}
	}

	/// <summary>
	/// Dialog screen for print preview that wraps the browser model and keeps dialog state under a
	/// fixed key.
	/// </summary>
	public class EPUBPrintChooserViewModel : Screen
	{
		private readonly ILogEx fLog;
		private readonly IBrand fBrand;
		private readonly WViewerPrefs fPrefs;
		private readonly EPUBPrintBrowserViewModel fBrowserModel;
		PersistState fPersistState;

		public EPUBPrintChooserViewModel(ILogEx log, IBrand brand, WViewerPrefs prefs)
		{
			fLog = log;
			fPrefs = prefs;
			fBrand = brand;
			fBrowserModel = IoC.Get<EPUBPrintBrowserViewModel>();
			ViewAttached += OnViewAttached;
		}

		/// <summary>
		/// The factory gives the browser model the layout flag, the zoom and a print helper.
		/// </summary>
		public EPUBPrintChooserViewModel(ILogEx log, IBrand brand, WViewerPrefs prefs, bool inIsFixedLayout, int inZoom)
		{
			fLog = log;
			fPrefs = prefs;
			fBrand = brand;
			fBrowserModel = IoC.Get<EPUBPrintBrowserViewModel.Factory>().Invoke(inIsFixedLayout, inZoom);
			ViewAttached += OnViewAttached;
		}

		void OnViewAttached(object sender, ViewAttachedEventArgs e)
		{
			// On each attach, the view goes to PersistState, the title gets the brand name, and
			// the IE print disclaimer is set when IE is selected. The preview is then refreshed.
			PersistState.AttachView(e.View, true);
			DisplayName = string.Format(Resources.PrintPreviewTitle, fBrand.BrandName);

			if (IEWebBrowser.IsSelectedBrowser)
			{
				IEWebBrowser.SetPrintHeaderDisclaimer();
			}

			BrowserViewModel.Update();
		}

		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);
			// The browser model is deactivated only when the screen closes, not on a plain
			// deactivation.
			if (close)
			{
				BrowserViewModel.Deactivate();
			}
		}

		public EPUBPrintBrowserViewModel BrowserViewModel
		{
			get { return fBrowserModel; }
		}

		public PersistState PersistState
		{
			// Created on first use and reused afterwards.
			get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "EPUBPrintChooserDialog")); }
		}

		public Color BackColor
		{
			// The system highlight color with its lightness changed by 0.9.
			get { return JalreRio.Core.ColorUtil.ChangeLightness(SystemColors.HighlightColor, 0.9); }
		}

		public void Print()
		{
			BrowserViewModel.Print();
		}

		public void ReportPrintSuccess()
		{
			BrowserViewModel.Chooser.ReportPrintSuccess();
		}

		public void Continue()
		{
			try
			{
				// Closes with a true result; a NotSupportedException from that is ignored.
				TryClose(true);
			}
			catch (NotSupportedException) { }
		}

		public delegate EPUBPrintChooserViewModel Factory(bool inIsFixedLayout, int inZoom);
	}

	/// <summary>
	/// Tree item for one TOC node, whose child items are built only when LoadChildren runs.
	/// </summary>
	public class EPUBTableOfContentsItemViewModel : TableOfContentsItemViewModel
	{
		readonly ILogEx fLog;
		readonly ImageResource fImageResource;
		WEPUBBook fBook;
		WEPUBTOCNode fNode;
		string fPage;
		BookLocation fLocation;

		public EPUBTableOfContentsItemViewModel(ILogEx log, ImageResource imageResource)
		{
			fLog = log;
			fImageResource = imageResource;
		}

		public void Init(WEPUBBook book, WEPUBTOCNode node)
		{
			// Runs once; later calls return while fBook is set. The location keeps both the node's
			// CFI and its sync-adjusted CFI.
			if (fBook != null) { return; }
			AllowDrag = true;
			fBook = book;
			fNode = node;
			fLocation = BookLocation.FromCFI(fNode.CFI, fNode.SyncAdjustedCFI);
			LoadData();
		}

		public override BookLocation Location
		{
			get { return fLocation; }
		}

		public override string Page
		{
			get
			{
				// Without page numbers, the base value is returned. Otherwise the label is looked
				// up on first read and cached, with the lookup repeated while it stays blank.
				if (fBook.HasPageNumbers == false)
				{
					return base.Page;
				}
				if (String.IsNullOrWhiteSpace(fPage))
				{
					fPage = fBook.GetPageLabelForCFI(fLocation.CFI);
				}
				return fPage;
			}
		}

		public bool IsDocumentContainer { get { return fNode == null ? false : fNode.Kind == TOCNodeKind.Section; } }

		/// <summary>
		/// Replaces the children, placeholder included, with items for the node's children. Each
		/// one inherits ShowPage and forwards expansion changes, and a section with children is
		/// expanded at once. An error is logged and keeps the items added so far.
		/// </summary>
		public override void LoadChildren()
		{
			try
			{
				if (HasChildren)
				{
					Children.Clear();
					foreach (WEPUBTOCNode childNode in fNode.Children)
					{
						EPUBTableOfContentsItemViewModel itemViewModel = IoC.Get<EPUBTableOfContentsItemViewModel>();
						itemViewModel.Init(fBook, childNode);
						itemViewModel.ShowPage = ShowPage;
						itemViewModel.IsExpandedChanged += NotifyIsExpandedChanged;
						Children.Add(itemViewModel);

						if (itemViewModel.HasChildren == true && itemViewModel.IsDocumentContainer == true)
						{
							itemViewModel.IsExpanded = true;
						}
					}
				}
			}
			catch (Exception e)
			{
				fLog.Error(e);
			}
		}

		void LoadData()
		{
			if (fNode == null) { return; }
			if (fNode.Children.Count > 0)
			{
				// The placeholder stands in for the children until LoadChildren replaces them.
				Children.Add(Placeholder);
			}
			Title = fNode.Title;
			NavTreeIcon icon = NavTreeIcon.Sections;
			// Root maps to Chapters, Image to Media and Section to SubSection. Text maps to
			// Sections or Page by HasChildren, and any other kind keeps Sections.
			switch (fNode.Kind)
			{
				case TOCNodeKind.Root:
					icon = NavTreeIcon.Chapters;
					break;
				case TOCNodeKind.Image:
					icon = NavTreeIcon.Media;
					break;
				case TOCNodeKind.Section:
					icon = NavTreeIcon.SubSection;
					break;
				case TOCNodeKind.Text:
					icon = HasChildren ? NavTreeIcon.Sections : NavTreeIcon.Page;
					break;
			}
			Image = fImageResource.GetImage(icon, IconSize.Small);
		}
	}

	/// <summary>
	/// Builds the book's outline, section list and search-result trees, and holds the current
	/// search and its suggestions.
	/// </summary>
	public class EPUBTableOfContentsViewModel : TableOfContentsViewModel
	{
		WEPUBBook fBook;
		WEPUBTOCNode fRoot;
		WEPUBSearchResults fSearchResults;

		public EPUBTableOfContentsViewModel(ILogEx log, ImageResource imageResource)
			: base(log, imageResource)
		{
			Suggestions = new ObservableCollection<string>();
		}

		public void Init(WEPUBBook inBook)
		{
			// Runs once; later calls return while fBook is set.
			if (fBook != null) { return; }
			fBook = inBook;
			fRoot = fBook.TOCRoot;
			ShowPageNumbers = fBook.HasPageNumbers;
			Reset();
		}

		public override void FreeResources()
		{
			base.FreeResources();
		}

		public ObservableCollection<string> Suggestions { get; private set; }

		public bool IsSortedByWeight
		{
			// Reads false when there are no results. Setting a new value re-sorts them, updates
			// SortLabel and rebuilds the search tree, and setting it without results does nothing.
			get { return EPUBBookSearchResults != null && EPUBBookSearchResults.IsSortedByWeight(); }
			set
			{
				if (EPUBBookSearchResults == null) { return; }
				if (value != EPUBBookSearchResults.IsSortedByWeight())
				{
					if (value)
					{
						EPUBBookSearchResults.SortByWeight();
						SortLabel = Properties.Resources.SortedByWeightLabel;
					}
					else
					{
						EPUBBookSearchResults.SortByBookOrder();
						SortLabel = Properties.Resources.SortedByBookOrderLabel;
					}
					NotifyOfPropertyChange(() => SortLabel);
					LoadSearch();
				}
			}
		}

		public string SortLabel { get; private set; }

		public override bool HasSearchResults
		{
			get { return fSearchResults != null; }
		}

		public override string ISBN
		{
			get { return fBook.ISBN; }
		}

		public override WEPUBSearchResults EPUBBookSearchResults
		{
			get { return fSearchResults; }
		}

		public override int BookHitCount
		{
			get
			{
				// Falls back to the base count when no search is active.
				if (fSearchResults == null)
				{
					return base.BookHitCount;
				}
				return fSearchResults.CountResults();
			}
		}

		public WEPUBSearchResults SearchResults
		{
			get { return fSearchResults; }
			private set
			{
				if (fSearchResults != value)
				{
					fSearchResults = value;
					NotifyOfPropertyChange(() => SearchResults);
				}
			}
		}

		public override void CopyOutlineLink()
		{
			try
			{
				// Copies a CFI link when the current item is an EPUB item with a CFI; otherwise
				// the base handles it. Errors are logged, not thrown.
				EPUBTableOfContentsItemViewModel item = CurrentItem as EPUBTableOfContentsItemViewModel;
				if (item != null && string.IsNullOrWhiteSpace(item.Location.CFI) == false)
				{
					WVBKLinkConstructor linkConstructor = new WVBKLinkConstructor(fBook.URL);
					Clipboard.SetData(DataFormats.Text, linkConstructor.CreateCFILink(item.Location.CFI));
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

		public string GetSearchResultRangesForPage(WEPUBSpineItem section)
		{
			// Empty when there is no search or no section; otherwise the CFI ranges of hits within
			// that section's CFI.
			if (SearchResults == null || section == null)
			{
				return string.Empty;
			}

			return SearchResults.CFIRangesOfResultsForPage(section.CFI);
		}

		protected override void ApplySearchTerms()
		{
			// Missing or empty terms drop the results. Other terms list up to 10 keyword
			// suggestions and start a new search. Reset runs in both cases.
			Suggestions.Clear();

			// clear search results
			if (SearchTerms == null || SearchTerms.IsEmpty())
			{
				SearchResults = null;
			}
			else
			{
				foreach (string s in fBook.SuggestKeywordsBeginningWith(SearchTerms.Content, 10))
				{
					Suggestions.Add(s);
				}

				// search for terms in the terms string
				SearchResults = new WEPUBSearchResults(fBook, SearchTerms.Content);
			}

			Reset();
			NotifyOfPropertyChange(() => Status);
		}

		protected override void LoadNormal()
		{
			// Root-kind nodes become root items at their CFI and don't report expansion changes.
			// Other nodes become EPUB items with page display, and expand at once when they are
			// sections with children. An exception ends the loop, but the items built so far are
			// still published.
			List<TreeItemViewModel> rootItemsList = new List<TreeItemViewModel>();
			try
			{
				foreach (WEPUBTOCNode node in fRoot.Children)
				{
					if (node.Kind == TOCNodeKind.Root)
					{
						TableOfContentsRootItemViewModel itemViewModel = IoC.Get<TableOfContentsRootItemViewModel>();
						itemViewModel.Init(fBook, BookLocation.FromCFI(node.CFI, node.SyncAdjustedCFI));
						rootItemsList.Add(itemViewModel);
					}
					else
					{
						TreeItemViewModel itemViewModel = null;
						EPUBTableOfContentsItemViewModel tocItemViewModel = IoC.Get<EPUBTableOfContentsItemViewModel>();
						tocItemViewModel.Init(fBook, node);
						tocItemViewModel.ShowPage = ShowPageNumbers;

						if (tocItemViewModel.HasChildren == true && tocItemViewModel.IsDocumentContainer == true)
						{
							tocItemViewModel.IsExpanded = true;
						}

						itemViewModel = tocItemViewModel;
						if (itemViewModel != null)
						{
							itemViewModel.IsExpandedChanged += OnTableOfContentsIsExpandedChanged;
							rootItemsList.Add(itemViewModel);
						}
					}
				}
			}
			catch (Exception e)
			{
				fLog.Error(e);
			}

			RootItems = new System.Collections.ObjectModel.ReadOnlyCollection<TreeItemViewModel>(rootItemsList);
		}

		protected override void LoadSectionList()
		{
			List<OptionViewModel<BookLocation>> sectionList = new List<OptionViewModel<BookLocation>>();
			try
			{
				// Follows the spine from Home through NextItem until HasNextItem is false. Tabs in
				// descriptions become seven spaces, and no sync-adjusted CFI is given.
				for (WEPUBSpineItem item = fBook.Home; item != null; item = item.HasNextItem ? item.NextItem : null)
				{
					OptionViewModel<BookLocation> spineItemViewModel =
						new OptionViewModel<BookLocation>(item.Description.Replace("\t", "       "), BookLocation.FromCFI(item.CFI, string.Empty));
					sectionList.Add(spineItemViewModel);
				}
			}
			catch (Exception e)
			{
				fLog.Error(e);
			}
			SectionList = new System.Collections.ObjectModel.ReadOnlyCollection<OptionViewModel<BookLocation>>(sectionList);
		}

		protected override void LoadSearch()
		{
			// Title and text matches get their own item types, and other rows the generic search
			// item. Each item gets the book, the row, the page setting and the current terms, and
			// a failure keeps the items already built.
			List<TreeItemViewModel> rootItemsList = new List<TreeItemViewModel>();
			try
			{
				fSearchRoot = WContentSearchResults.Create(EPUBBookSearchResults);
				if (fSearchRoot != null)
				{
					foreach (WContentSearchResultRow row in fSearchRoot.Results)
					{
						TableOfContentsSearchItemViewModel itemViewModel = null;
						if (row.Type == ContentResultType.TitleMatch)
						{
							itemViewModel = IoC.Get<ToCTitleSearchItemViewModel>();
						}
						else if (row.Type == ContentResultType.TextMatch)
						{
							itemViewModel = IoC.Get<ToCTextSearchItemViewModel>();
						}
						else
						{
							itemViewModel = IoC.Get<TableOfContentsSearchItemViewModel>();
						}

						if (itemViewModel != null)
						{
							itemViewModel.Init(fBook, row);
							itemViewModel.ShowPage = ShowPageNumbers;
							itemViewModel.SearchTerms = SearchTerms;
							itemViewModel.IsExpandedChanged += OnTableOfContentsIsExpandedChanged;
							rootItemsList.Add(itemViewModel);
						}
					}
				}
			}
			catch (Exception e)
			{
				fLog.Error(e);
			}

			RootItems = new System.Collections.ObjectModel.ReadOnlyCollection<TreeItemViewModel>(rootItemsList);
		}
	}
}
