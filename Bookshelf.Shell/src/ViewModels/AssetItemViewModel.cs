/*
 * Backs one library item in a navigation tree: it exposes title, author, summary, cover, badge and
 * status labels for binding, and turns download and copy callbacks into property-change
 * notifications. The cover loads lazily. The first read of Cover calls RefreshCoverAndBadge, which
 * picks a stock image by icon type or file extension, or for a licensed vital book starts
 * LoadCoverFromVitalBook on a background worker. When no preview is found there,
 * LoadCoverFromCache looks for a cached jpg by ISBN and then reads it, downloads it through
 * DownloadCover and CoverLoaded, or subscribes to LocationsChangedEvent to retry later. Worker
 * results are frozen images that are handed back through Execute.OnUIThread before any bound
 * property is set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bookshelf.Base;
using Bookshelf.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.App;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Properties;
using Bookshelf.Shell.Tasks;
using Bookshelf.Shell.Views;
using Caliburn.Micro;
using System.Drawing;
using JalreRio.Core;
using Execute = Caliburn.Micro.Execute;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Bookshelf.Shell.ViewModels
{
	/// <summary>
	/// Takes LocationsChangedEvent only after LoadCoverFromCache subscribes it, which happens when
	/// no cover web address is set; Handle then repeats the cache lookup.
	/// </summary>
	public class AssetItemViewModel : NavTreeItemViewModel, IHandle<LocationsChangedEvent>
	{
		private readonly WAssetDownload fAssetDownload;
		private readonly CopyFileController fCopyFileController;
		private readonly WAssetManager fAssetManager;
		private readonly NetworkMonitor fNetMon;
		private readonly IEventAggregator fEventAggregator;

		private const string KindKey = "Kind";
		private const string AuthorKey = "Author";

		/// <summary>
		/// Supplied by Init and used by DownloadCover to create and queue cover requests.
		/// </summary>
		private WHttpRequestManager fCoverDownloadMgr;
		/// <summary>
		/// Holds the last cover request, so DownloadCover can refuse to queue another while this
		/// one is still pending or active.
		/// </summary>
		private WHttpRequest fCoverDownloadReqest;

		/// <summary>
		/// Set on the first read of Cover so the cover refresh runs only once; Init resets it to
		/// false.
		/// </summary>
		private bool fCoverLoaded;
		/// <summary>
		/// Created on first use of OToolTip; until then SetTooltipImage has nothing to write to.
		/// </summary>
		private WToolTip fTooltip;
		private AssetTooltipViewModel fAssetTooltip;
		private ImageSource fCover;
		private string fSummary;
		private bool fHasProgress;
		private float fProgress;
		private bool fIsActive;
		private bool fNeedsDownload;
		private string fInfoLabel;
		private string fErrorLabel;
		private RelayCommand fCancelCommand;

		/// <summary>
		/// The labels start as empty strings rather than null because the InfoLabel and ErrorLabel
		/// setters call Equals on the current value.
		/// </summary>
		public AssetItemViewModel(ILogEx log, CopyFileController copyFileController, ImageResource imageResource, NetworkMonitor netMon, WAssetDownload assetDownload, WAssetManager assetManager, IEventAggregator eventAggregator) : base(log, imageResource)
		{
			fCopyFileController = copyFileController;
			fAssetDownload = assetDownload;
			fAssetManager = assetManager;
			fNetMon = netMon;
			fEventAggregator = eventAggregator;

			fInfoLabel = String.Empty;
			fErrorLabel = String.Empty;

			NeedsDownload = false;
			BorderWidth = 0;
		}

		public void Init(WNavTreeItem item, WHttpRequestManager coverDownloadMgr)
		{
			// Returns early when Data is already set, so a second call keeps the first item and
			// cover manager.
			if (Data != null)
				return; // already have data
			base.Init(item);
			fCoverDownloadMgr = coverDownloadMgr;
			AllowDrag = true;

			// A download already pending or active for this URL is shown at once through
			// OnDownloadActive, so the item starts in the pending state.
			fCoverLoaded = false;
			// The cover image is loaded as part of this view - the timing of the notification will
			// determine when it is fetched

			if (fAssetDownload.IsPendingOrActive(item.URL))
				OnDownloadActive();
			
		}

		public WToolTip OToolTip
		{
			get
			{
				if (fTooltip == null)
				{
					// Built with a 400 by 400 rectangle on first access; SetTooltipImage then
					// copies in the current cover if one is already loaded.
					fTooltip = Data.CreateToolTip(new System.Drawing.Rectangle(0, 0, 400, 400));
					SetTooltipImage();
				}
				return fTooltip;
			}
		}

		public AssetTooltipViewModel ToolTip
		{
			// Built only once, so later changes to title or cover are not carried into an existing
			// tooltip.
			get { return fAssetTooltip ?? (fAssetTooltip = CreateAssetTooltip()); }
		}

        /// <summary>
        /// Gathers title, cover, publication date, author, the ISBN from the base URL link, and
        /// version, build date and format from the book file info. Reading Cover here can start the
        /// lazy cover load. The format gains its variant in brackets, for example format "EPUB"
        /// with variant "Fixed" gives "EPUB (Fixed)". Copy and print limits are filled only for
        /// picture books and EPUB books that can be opened.
        /// </summary>
        private AssetTooltipViewModel CreateAssetTooltip()
        {
            AssetTooltipViewModel assetTooltip = new AssetTooltipViewModel();
            assetTooltip.Title = Title;
            assetTooltip.Cover = Cover;
            assetTooltip.PublicationDate = fAssetManager.GetPublicationDate(Data.URL);
            assetTooltip.Author = Data.Author;
            assetTooltip.VBID = new WVSTILink(Data.BaseURL).ISBN;
            WVBKFileInfo bookInfo = new WVBKFileInfo(Data.URL);
            if (bookInfo != null)
            {
                assetTooltip.Version = bookInfo.BookVersion;
                assetTooltip.CreatedDate = bookInfo.BuiltDate;
                string format = bookInfo.Format;
                if (!String.IsNullOrEmpty(bookInfo.Variant))
                    format = format + " (" + bookInfo.Variant + ")";
                assetTooltip.Format = format;
            }
            if (bookInfo.IsPictureBook())
            {
                WVBKPictureBook book = WVBKPictureBook.GetBook(Data.URL);
                if (book != null)
                {
                    // A limit of -1 shows Resources.Unlimited; any other value, such as 10, is
                    // formatted into the NumPages text.
                    assetTooltip.CopyLimit = book.CopyDRMLimit == -1 ? Resources.Unlimited : String.Format(Resources.NumPages, book.CopyDRMLimit);
                    assetTooltip.PrintLimit = book.PrintDRMLimit == -1 ? Resources.Unlimited : String.Format(Resources.NumPages, book.PrintDRMLimit);
                }
            }
            else if (bookInfo.IsEPUBBook())
            {
                WEPUBBook book = WEPUBBook.GetBook(Data.URL);
                if (book != null)
                {
                    assetTooltip.CopyLimit = book.CopyDRMLimit == -1 ? Resources.Unlimited : String.Format(Resources.NumPages, book.CopyDRMLimit);
                    assetTooltip.PrintLimit = book.PrintDRMLimit == -1 ? Resources.Unlimited : String.Format(Resources.NumPages, book.PrintDRMLimit);
                }
            }
            return assetTooltip;
        }

		public bool HasCover
		{
			// False while the Cover getter is falling back to GenericCover, so bindings can tell a
			// real cover from the placeholder.
			get { return fCover != null; }
		}
			   
		public ImageSource Cover
		{
			get
			{
				// The flag is set before the refresh, so a read of Cover made during the refresh
				// does not start a second one.
				if (!fCoverLoaded)
				{
					fCoverLoaded = true;
					RefreshCoverAndBadge();
				}
				// Until a cover is assigned, which can happen later from a background path, the
				// generic cover is returned.
				return fCover ?? fImageResource.GenericCover;
			}
			private set
			{
				// The setter raises no change notification itself, so every caller follows it with
				// NotifyOfPropertyChange for HasCover and Cover.
				fCover = value;
				SetTooltipImage();
			}
		}

		public bool HasCoverLabel
		{
			get { return !String.IsNullOrWhiteSpace(CoverLabel); }
		} 

		public string CoverLabel { get; private set; }

		/// <summary>
		/// Both the OToolTip getter and the Cover setter call this, so whichever of tooltip and
		/// cover appears second triggers the image copy. Only BitmapSource covers are turned into
		/// PNG bytes and passed with their length and the title.
		/// </summary>
		private void SetTooltipImage()
		{
			if (fCover == null || fTooltip == null)
				return;
			var bitmapSource = fCover as BitmapSource;
			if (bitmapSource != null)
			{
				WToolTip tooltip = OToolTip;
				byte[] png = ImageConvert.BitmapSourceToPngBuffer(bitmapSource);
				tooltip.SetImage(png, png.Length, Title);
			}
		}

		public bool HasBadge
		{
			get { return Badge != null; }
		}

		public ImageSource Badge { get; private set; }

		public int BorderWidth { get; private set; }

		public string Author
		{
			get { return Data.Author; }
		}

		public long LastAccessTime
		{
			get { return Data.LastAccessTime; }
		}

		public string Summary
		{
			// With no status summary set, or after an empty one is set, the item's own summary
			// text shows instead.
			get { return String.IsNullOrEmpty(fSummary) ? Data.SummaryText : fSummary; }
			private set
			{
				fSummary = value;
				NotifyOfPropertyChange(() => Summary);
			}
		}

		public bool HasProgress
		{
			get { return fHasProgress; }
			private set 
				{ 
					// Notifies only on a real change, because the Progress setter assigns this on
					// every progress update.
					if (fHasProgress != value)
					{
						fHasProgress = value; 
						NotifyOfPropertyChange(() => HasProgress);
					}
				}
		}

		public float Progress
		{
			get { return fProgress; }
			private set 
			{ 
				fProgress = value; 
				NotifyOfPropertyChange(() => Progress);
				// Any positive progress shows the progress bar; a value of 0 hides it.
				HasProgress = fProgress > 0;
			}
		}

		public bool IsActive
		{
			get { return fIsActive; }
			// Clearing IsActive also sets Progress to 0, which in turn sets HasProgress to false.
			private set { fIsActive = value; NotifyOfPropertyChange(() => IsActive); if (!fIsActive) Progress = 0; }
		}

		public bool NeedsDownload
		{
			get { return fNeedsDownload; }
			private set { fNeedsDownload = value; NotifyOfPropertyChange(() => NeedsDownload); }
		}
		
		public bool HasInfoLabel
		{
			get; private set;
		}

		public string InfoLabel
		{
			get { return fInfoLabel; }
			set 
			{ 
			  // fInfoLabel is never null: a null or blank value goes through the first branch and
			  // null becomes an empty string, so Equals is always safe to call. Setting null when
			  // the label is "x" stores "", recomputes HasInfoLabel and raises both notifications.
			  if (fInfoLabel.Equals(value))
				  return;
			  if (String.IsNullOrWhiteSpace(fInfoLabel) || String.IsNullOrWhiteSpace(value))
				fInfoLabel = value ?? String.Empty;
			  else
				fInfoLabel = value;
			  HasInfoLabel = !String.IsNullOrWhiteSpace(fInfoLabel);
			  NotifyOfPropertyChange(() => HasInfoLabel);
			  NotifyOfPropertyChange(() => InfoLabel);
			}
		}

		public bool HasErrorLabel
		{
			get; private set;
		}

		public string ErrorLabel
		{
			get { return fErrorLabel; }
			set
			{
				// Follows the same rules as InfoLabel: null becomes an empty string, an equal
				// value returns early, and HasErrorLabel is recomputed before both notifications.
				if (fErrorLabel.Equals(value))
					return;
				if (String.IsNullOrWhiteSpace(fErrorLabel) || String.IsNullOrWhiteSpace(value))
				  fErrorLabel = value ?? String.Empty;
				else
				  fErrorLabel = value;
				HasErrorLabel = !String.IsNullOrWhiteSpace(fErrorLabel);
				NotifyOfPropertyChange(() => HasErrorLabel);
				NotifyOfPropertyChange(() => ErrorLabel);
			}
		}

		public string AutomationTitle
		{
			get
			{
				// With title T and author A this gives the TitleByAuthor text. The missing suffix
				// is added when the asset does not exist or is not in the local library, and the
				// item's summary text follows after "; ".
				string automationTitle = String.IsNullOrWhiteSpace(Author) ? Title : String.Format(Resources.TitleByAuthor, Title, Author);
				if (!fAssetManager.AssetExists(Data.URL) || !fAssetManager.AssetInLocalLibrary(Data.URL))
					automationTitle += " " + Resources.AssetMissingExtension;
				if (!String.IsNullOrEmpty(Data.SummaryText))
					automationTitle += "; " + Data.SummaryText;
				return automationTitle;
			}
		}
		
		public ICommand CancelCommand
		{
			// Created once and reused; the command parameter is ignored.
			get { return fCancelCommand ?? (fCancelCommand = new RelayCommand(param => Cancel())); }
		}

		public void Cancel()
		{
			// Acts only while an operation is active, and tells both the download and the copy
			// controller to cancel because either one may own it.
			if (IsActive)
			{
				fAssetDownload.Cancel(Data.URL);
				fCopyFileController.Cancel(Data.URL);
			}
		}

		/// <summary>
		/// Items without data sort after others. The key "Author" or "Kind" picks that comparison,
		/// and any other field name falls back to comparing titles.
		/// </summary>
		public int CompareTo(AssetItemViewModel other, string field)
		{
			WNavTreeItem aData = Data, bData = other.Data;
			if (aData == null)
				return 1;
			else if (bData == null)
				return -1;
			else if (field.Equals(AuthorKey))
				return aData.CompareAuthor(bData);
			else if (field.Equals(KindKey))
				return aData.CompareKind(bData);
			else
				return aData.CompareTitle(bData);
		}

		/// <summary>
		/// Queued state: marks the item active and shows the pending text in both the summary and
		/// the info label.
		/// </summary>
		public void OnDownloadActive()
		{
			IsActive = true;
			Summary = Resources.DownloadStatusPending;
			InfoLabel = Resources.DownloadStatusPending;
		}
			
		/// <summary>
		/// Clears any badge and error from an earlier attempt and shows zero progress, formatted as
		/// "0.00" in the summary and "0.0" in the label.
		/// </summary>
		public void OnDownloadStarted()
		{
			IsActive = true;
			Badge = null;
			NotifyOfPropertyChange(() => Badge);
			Summary = String.Format(Resources.DownloadProgress2, 0.0.ToString("f2"));
			ErrorLabel = String.Empty;
			InfoLabel = String.Format(Resources.DownloadStatusProgress2, 0.0.ToString("f1"));
		}

		public void OnDownloadProgress(int pos, int max, float progress)
		{
			// Converts bytes to MiB; for example pos 5,242,880 gives 5.00 in the summary and 5.0
			// in the label. When max is 0 or less the total is unknown, so Progress is left alone
			// and only the position is shown.
			var posMB = pos / (1024.0 * 1024.0);
			if (max > 0)
			{
				Progress = progress;
				var maxMB = max / (1024.0 * 1024.0);
				Summary = String.Format(Resources.DownloadProgress1, posMB.ToString("f2"), maxMB.ToString("f2"));
				InfoLabel = String.Format(Resources.DownloadStatusProgress1, posMB.ToString("f1"), maxMB.ToString("f1"));
			}
			else
			{
				Summary = String.Format(Resources.DownloadProgress2, posMB.ToString("f2"));
				InfoLabel = String.Format(Resources.DownloadStatusProgress2, posMB.ToString("f1"));
			}
		}

		/// <summary>
		/// Stamps the summary with the current short date and time, clears the label and refreshes
		/// the cover and badge to restore the normal look.
		/// </summary>
		public void OnDownloadCanceled()
		{
			IsActive = false; 
			var date = DateTime.Now;
			Summary = String.Format(Resources.DownloadCanceledSummary, date.ToShortDateString() + " " + date.ToShortTimeString());
			InfoLabel = String.Empty;
			RefreshCoverAndBadge();
		}

		/// <summary>
		/// The fixed failure text goes in ErrorLabel and the reason in InfoLabel; clearing IsActive
		/// also clears the progress bar.
		/// </summary>
		public void OnDownloadError(string reason)
		{
			IsActive = false; 
			var date = DateTime.Now;
			Summary = String.Format(Resources.DownloadFailedSummary, date.ToShortDateString() + " " + date.ToShortTimeString(), reason);
			ErrorLabel = Resources.DownloadFailed;
			InfoLabel = reason;
		}

		/// <summary>
		/// Clears NeedsDownload and refreshes the cover, since the book file is now present.
		/// AutomationTitle is notified because its missing suffix depends on the asset.
		/// </summary>
		public void OnDownloadSuccess()
		{
			IsActive = false; NeedsDownload = false;
			var date = DateTime.Now;
			Summary = String.Format(Resources.DownloadSuccessSummary, date.ToShortDateString() + " " + date.ToShortTimeString());
			InfoLabel = String.Empty;
			RefreshCoverAndBadge();
			NotifyOfPropertyChange(() => AutomationTitle);
		}

		/// <summary>
		/// The copy handlers mirror the download ones but mostly update only Summary; the copy
		/// success and cancel handlers do not refresh the cover.
		/// </summary>
		public void OnCopyFileActive()
		{
			IsActive = true;
			Summary = Resources.CopyFileStatusPending;
		}
			
		public void OnCopyFileStarted()
		{
			IsActive = true;
			Summary = String.Format(Resources.CopyProgress2, 0.0.ToString("f2"));
		}

		/// <summary>
		/// Same MiB arithmetic as OnDownloadProgress; a max of 0 or less shows only the position
		/// and leaves Progress unchanged.
		/// </summary>
		public void OnCopyFileProgress(int pos, int max, float progress)
		{
			var posMB = pos / (1024.0 * 1024.0);
			if (max > 0)
			{
				Progress = progress;
				var maxMB = max / (1024.0 * 1024.0);
				Summary = String.Format(Resources.CopyProgress1, posMB.ToString("f2"), maxMB.ToString("f2"));
			}
			else
			{
				Summary = String.Format(Resources.CopyProgress2, posMB.ToString("f2"));
			}
		}

		public void OnCopyFileCanceled()
		{
			IsActive = false; 
			var date = DateTime.Now;
			Summary = String.Format(Resources.CopyFileCanceledSummary, date.ToShortDateString() + " " + date.ToShortTimeString());
		}

		/// <summary>
		/// Uses the same error and info labels as a failed download, so both kinds of failure look
		/// alike in the view.
		/// </summary>
		public void OnCopyFileFailed(string reason)
		{
			IsActive = false; 
			var date = DateTime.Now;
			Summary = String.Format(Resources.CopyFileFailedSummary, date.ToShortDateString() + " " + date.ToShortTimeString(), reason);
			ErrorLabel = Resources.DownloadFailed;
			InfoLabel = reason;
		}

		public void OnCopyFileSuccess()
		{
			IsActive = false; NeedsDownload = false;
			Summary = Resources.CopyFileStatusComplete;
		}

		/// <summary>
		/// Picks a stock cover by IconType. For other items that are not vital books it uses the
		/// MIME type of the link extension, the embedded cover of an EPUB, or otherwise a blank
		/// cover labelled with the upper-cased extension, for example "PDF".
		/// </summary>
		private void RefreshCoverAndBadge()
		{
			ImageSource img = null;

			if (Data.IconType == NavTreeIcon.Folder)
				img = fImageResource.FolderIcon32;
			else if (Data.IconType == NavTreeIcon.BookshelfGroup)
				img = fImageResource.BookshelfGroupIcon32;
			else if (Data.IconType == NavTreeIcon.InternetItem)
			{
				using (WVSTILink link = new WVSTILink(Data.URL))
				{
				   string mime = MimeTypeParser.Get("." + link.Extension.ToLower());
				   if (mime.StartsWith("image"))
					  img = fImageResource.ImageUrlCover;
				   else
					  img = fImageResource.InternetItemCover;
				}
			}
			else if (Data.IconType == NavTreeIcon.ImageAsset)
				img = fImageResource.ImageCover;
			else if (Data.IconType == NavTreeIcon.AudioAsset)
				img = fImageResource.AudioCover;
			else if (Data.IconType == NavTreeIcon.VideoAsset)
				img = fImageResource.VideoCover;
			else if (!fAssetManager.IsVitalBook(Data.BaseURL))
			{
				// Look up icon
				using (WVSTILink link = new WVSTILink(Data.URL))
				{
					string mime = MimeTypeParser.Get("." + link.Extension.ToLower());

					if (mime.StartsWith("image"))
						img = fImageResource.ImageCover;
					else if (mime.StartsWith("audio"))
						img = fImageResource.AudioCover;
					else if (mime.StartsWith("video"))
						img = fImageResource.VideoCover;
					else if (link.Extension.ToUpper() == "EPUB")
					{
						WEPUBBook book = WEPUBBook.GetBook(new WOFileRef(link.Path));
						if (book != null)
							img = ImageConvert.BitmapToBitmapSource((Bitmap)book.CoverImage);
					}
					else
					{
						img = fImageResource.BlankCover;
						CoverLabel = link.Extension.ToUpper();
					}
				}
			}

			// Licensed vital books skip any stock image and load asynchronously. The early return
			// keeps a stock image from replacing the preview.
			if (fAssetManager.HaveLicenseFor(Data.BaseURL) && fAssetManager.IsVitalBook(Data.BaseURL))
			{
				LoadCoverFromVitalBook();
				return;
			}

			// Nothing changes when no image was chosen; otherwise the border is shown and every
			// cover-related property is notified.
			if (img != null)
			{
				BorderWidth = 1;
				NotifyOfPropertyChange(() => BorderWidth);
				
				Cover = img;
				NotifyOfPropertyChange(() => HasCover);
				NotifyOfPropertyChange(() => Cover);
				NotifyOfPropertyChange(() => CoverLabel);
				NotifyOfPropertyChange(() => HasCoverLabel);
			}
		}
		
		/// <summary>
		/// A background worker fetches the preview only if the asset exists, and freezes it so the
		/// UI thread can use it. The result stays null when the asset is missing, the preview is
		/// null or reading throws, and that leads to the fallback below.
		/// </summary>
		private void LoadCoverFromVitalBook()
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += (s, e) =>
			{
				try
				{
					if (fAssetManager.AssetExists(Data.BaseURL))
					{
						var coverImage = fImageResource.GetPreviewForUrl(Data.BaseURL);
						if (coverImage != null)
							coverImage.Freeze();
						e.Result = coverImage;
					}
				}
				catch (Exception ex)
				{
					e.Result = null;
					fLog.Error("Failed to read cover image from vbk: {0}", Data.BaseURL);
					fLog.Error(ex);
				}
			};
			worker.RunWorkerCompleted += (s, e) =>
			{
				if (e.Cancelled)
					// The user cancelled the file loading
					return;
				if (e.Result == null)
				{
					// Failed to find a cover
					Execute.OnUIThread(() => 
					{ 
						// Without a preview it tries the ISBN cover cache. When the book file is
						// missing it also marks NeedsDownload and shows the missing badge;
						// otherwise the badge is cleared.
						LoadCoverFromCache();
						if (new WVBKFileInfo(Data.BaseURL).BookIsMissing())
						{
							NeedsDownload = true;
							Badge = fImageResource.MissingBadge;
						}
						else
							Badge = null;

						NotifyOfPropertyChange(() => Badge);
						NotifyOfPropertyChange(() => HasBadge);
					});
					return;
				}

				// A result that is not a BitmapSource becomes null here, which is handled by the
				// cover == null branches below.
				ImageSource cover = e.Result as BitmapSource;
				Execute.OnUIThread(() => 
				{ 
					try 
					{ 
						// This code is run on the main UI thread
						ImageSource badge = null;
						// The expiry check needs a BaseURL longer than 4 characters and a license.
						// An expired book with a cover gets the missing badge, and a VitalBook
						// item without one gets a blank cover labelled with its extension; both
						// show the Expired label.
						if (Data.BaseURL.Length > 4 && fAssetManager.HaveLicenseFor(Data.BaseURL) && fAssetManager.HasExpired(Data.BaseURL))
						{
							if (cover != null)
								badge = fImageResource.MissingBadge;
							else if (Data.IconType == NavTreeIcon.VitalBook)
							{
								// Make up default cover image based on ext
								cover = fImageResource.BlankCover;
								using (WVSTILink link = new WVSTILink(Data.URL))
									CoverLabel = link.Extension.ToUpper();
							}
								
							InfoLabel = Resources.Expired;
						}
						else if (cover != null)
						{
							// Get cover w/ badge
							using (WVSTILink link = new WVSTILink(Data.URL))
							{
							// A pointer fragment means the link points inside a book, so a badge
							// for the target kind is laid over the book's cover; a link without
							// one gets no badge.
							if (link.HasPointerFragment)
							{
								// determine specific badge to use
								if (Data.IconType == NavTreeIcon.ImageAsset)
									badge = fImageResource.ImageUrlBadge;
								else if (Data.IconType == NavTreeIcon.AudioAsset)
									badge = fImageResource.AudioBadge;
								else if (Data.IconType == NavTreeIcon.VideoAsset)
									badge = fImageResource.VideoBadge;
								else if (Data.IconType == NavTreeIcon.Chapter)
									badge = fImageResource.ChapterBadge;
								else if (Data.IconType == NavTreeIcon.Page)
									badge = fImageResource.PageBadge;
								else if (Data.IconType == NavTreeIcon.InternetItem)
									badge = fImageResource.InternetItemBadge;
								else
									badge = fImageResource.GetImage(Data.IconType, IconSize.Large);
							}
							}
						}

						if (cover != null)
						{
							BorderWidth = 1;
							NotifyOfPropertyChange(() => BorderWidth);
							Cover = cover;
							NotifyOfPropertyChange(() => HasCover);
							NotifyOfPropertyChange(() => Cover);
							NotifyOfPropertyChange(() => CoverLabel);
							NotifyOfPropertyChange(() => HasCoverLabel);
						}
	
						// Always assigned, so a null badge clears one shown earlier.
						Badge = badge;
						NotifyOfPropertyChange(() => Badge);
						NotifyOfPropertyChange(() => HasBadge);
					}
					catch (Exception ex)
					{
						fLog.Error("Failed to load cover image from vbk: {0}", Data.BaseURL);
						fLog.Error(ex);
					}
				});
			};
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Needs a BaseURL longer than 4 characters and a non-blank ISBN. The worker makes sure
		/// UserDataFolder\cache\covers\240\ exists and checks for &lt;isbn&gt;.jpg there.
		/// </summary>
		private void LoadCoverFromCache()
		{
			if (Data.BaseURL.Length <= 4)
				return;

			WVSTILink vstiLink = new WVSTILink(Data.BaseURL);
			if (String.IsNullOrWhiteSpace(vstiLink.ISBN))
				return;

			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += (s, e) =>
			{
				var isbn = e.Argument as string;
				try
				{
					var coverCache = WOFileRef.UserDataFolder + "\\cache\\";
					if (!Directory.Exists(coverCache))
						Directory.CreateDirectory(coverCache);
					var coverPath = String.Format("{0}covers\\{1}\\", coverCache, 240);
					if (!Directory.Exists(coverPath))
						Directory.CreateDirectory(coverPath);

					if (isbn != null)
					{
						var fileName = String.Format("{0}{1}.jpg", coverPath, isbn);
                        var result = new LoadCoverResult { ISBN = isbn, FileName = fileName, Exists = File.Exists(fileName) };
						e.Result = result;
					}
				}
				catch (Exception ex)
				{
					fLog.Error("Failed to cache cover image: {0}", isbn);
					fLog.Error(ex);
				}
			};
			worker.RunWorkerCompleted += (s, e) =>
			{
				// A null result means the worker threw or got no ISBN, and nothing further is
				// tried.
				if (e.Cancelled || e.Result == null)
					// The user cancelled the file loading
					return;

				var res = (LoadCoverResult)e.Result;
				Execute.OnUIThread(() => 
				{ 
					// An existing file is read directly. Otherwise the cover is downloaded at
					// width 240 if a covers address is set; if not, the item waits for
					// LocationsChangedEvent, whose handler calls this method again.
					if (res.Exists)
						ReadCover(res.FileName);
					else if (!String.IsNullOrEmpty(WebAddress.Covers))
						// Not exists, so download it if possible
						DownloadCover(res.ISBN, 240, res.FileName);
					else
						// Not exists, can't download so subscribe to locationschanged event and then try later
						fEventAggregator.Subscribe(this);
				});
			};
			worker.RunWorkerAsync(vstiLink.ISBN);
		}

		/// <summary>
		/// Skips when an earlier request is still pending or active, or when the network monitor
		/// reports offline. The URL is the covers address, then the ISBN, then "/width/" and the
		/// size, for example ".../&lt;isbn&gt;/width/240", and the response is saved to fileName.
		/// </summary>
		private void DownloadCover(string isbn, int size, string fileName)
		{
			if (fCoverDownloadReqest != null && fCoverDownloadReqest.IsPendingOrActive())
				return;

			if (!fNetMon.IsOnline(false))
				return;

			var url = String.Format("{0}{1}/width/{2}", WebAddress.Covers, isbn, size);
			fCoverDownloadReqest = fCoverDownloadMgr.CreateRequest(url);
			fCoverDownloadReqest.DownloadLocation = fileName;
			fCoverDownloadReqest.ResponseLocation = WHttpResponseLocation.Download;
			fCoverDownloadReqest.StateChanged += CoverLoaded;
			fCoverDownloadMgr.QueueRequest(fCoverDownloadReqest.ID);
		}

		/// <summary>
		/// Ignores intermediate states and unsubscribes once the request finishes, so each request
		/// is handled once. Cancelled requests end silently, failures are logged, and success reads
		/// the saved file.
		/// </summary>
		private void CoverLoaded(object sender, EventArgs e)
		{
			var req = sender as WHttpRequest;
			if (req == null || req.IsPendingOrActive())
				return; 

			var fileName = req.DownloadLocation;
			req.StateChanged -= CoverLoaded;

			if (req.RequestState == WHttpRequestState.Cancelled)
				return;

			if (req.RequestState == WHttpRequestState.Failed)
			{
				fLog.Error("Failed to cache cover image: {0}", fileName);
				fLog.Error(req.Error);
				return;
			}

			// Cover is cached locally as fileName - now read it
			ReadCover(fileName);
		}

		/// <summary>
		/// Loads the file path as a Uri into a BitmapImage on a worker and freezes it. On the UI
		/// thread it then sets the border and the cover; failures are logged and the cover stays as
		/// it was.
		/// </summary>
		private void ReadCover(string fileName)
		{
			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += (s, e) =>
			{
				try
				{
					var url = e.Argument as string;
					if (url == null)
						return;
					var img = new System.Windows.Media.Imaging.BitmapImage(new Uri(url));
					img.Freeze();		// Must freeze to make accessible across threads
					e.Result = img;

				}
				catch (Exception ex)
				{
					fLog.Error("Failed to read cover image: {0}", fileName);
					fLog.Error(ex);
					e.Result = null;
				}
			};
			worker.RunWorkerCompleted += (s, e) =>
			{
				if (e.Cancelled || e.Result == null)
					return;

				var img = e.Result as System.Windows.Media.Imaging.BitmapImage;
				Execute.OnUIThread(() => 
				{ 
					try 
					{ 
						// This code is run on the main UI thread
						BorderWidth = 1;
						NotifyOfPropertyChange(() => BorderWidth);
						Cover = img;
						NotifyOfPropertyChange(() => HasCover);
						NotifyOfPropertyChange(() => Cover);
					}
					catch (Exception ex)
					{
						fLog.Error("Failed to load cover image: {0}", fileName);
						fLog.Error(ex);
					}
				});

			};
			worker.RunWorkerAsync(fileName);
		}

		/// <summary>
		/// Subscribed only from LoadCoverFromCache, so this retries the cache lookup once locations
		/// become known.
		/// </summary>
		public void Handle(LocationsChangedEvent message)
		{
			// We are now ready to request covers
			LoadCoverFromCache();
		}

		/// <summary>
		/// Carries the ISBN, target path and existence flag from the cache worker to its completion
		/// handler.
		/// </summary>
		private struct LoadCoverResult
		{
			public string ISBN;
			public string FileName;
			public bool Exists;
		}
		
	}
}
