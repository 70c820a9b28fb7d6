/*
 * Shows one image in its own window, with zoom, a caption toggle and copy to the clipboard. The
 * first Init call on an instance sets the source, and any later call returns early. Each source
 * path ends the same way: a System.Drawing Bitmap in fImage for the clipboard, its pixel size in
 * ActualWidth and ActualHeight, and a converted WPF ImageSource in Image. Downloads write into a
 * memory stream asynchronously, report through Message and Progress, and finish in OnDownloadEnd.
 * Zoom methods scale the pixel size by a running factor, and OnDeactivate unhooks and cancels any
 * download, then disposes the stream, figure and bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Bookshelf.Core;
using JalreRio.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Base;
using System.Net;
using Bookshelf.Shell.ClassExtensions;
using Bookshelf.Shell.Properties;
using Bookshelf.Shell.Tasks;

namespace Bookshelf.Shell.ViewModels
{
    // This class can display an image from a URL or one on a BookRef.
    public class ImageViewModel : Screen
    {
        private readonly ILogEx fLog;
        private readonly IBrand fBrand;
        private readonly ImageResource fImageResource;
        private readonly WViewerPrefs fPrefs;

        /// <summary>
        /// Non-null only for the file or URL overload of Init; Title and LoadImage check it before
        /// Figure.
        /// </summary>
        private string fSource;
        
        private HttpServiceCall fWebGet;
        private MemoryStream fMemoryStream;
        private Bitmap fImage;
        /// <summary>
        /// Running zoom factor applied to the pixel size; 1.0 means actual size.
        /// </summary>
        private double fScale;
        private PersistState fPersistState;
        private bool fShowToolbar;
        private bool fShowCaption;
        private bool fHasCaption;
        private bool fIsBusy;
        private double fProgress;
        private string fMessage;
        private System.Windows.Media.ImageSource fImageSource;
        private double fWidth;
        private double fHeight;

        public ImageViewModel(ILogEx log, IBrand brand, ImageResource imageResource, WViewerPrefs prefs)
        {
            fLog = log;
            fBrand = brand;
            fImageResource = imageResource;
            fPrefs = prefs;
            fScale = 1.0;
            ShowToolbar = true;
            HasCaption = false;
            ShowCaption = true;

            // Window placement is attached through PersistState each time a view is attached.
            ViewAttached += OnViewAttached;
        }

        #region Interface

        public void Init(string src, bool isUrl) // can load locally given filepath or download from server given URL
        {
            // A second call is ignored once a source is set, whether it was a file path or a URL.
            if (fSource != null)
                return;

            fSource = src;

            if (isUrl)
            {
                DownloadImage(src);
            }
            else
            {
                LoadImage();
            }

            // Title uses the source string, so for a URL the window caption shows the URL followed
            // by the brand name.
            DisplayName = Title;
        }

        public void Init(IBook inBook, IFigure inFigure)
        {
            // Only the first call with a non-null book takes effect; later calls keep the original
            // book and figure.
            if (Book != null)
                return;

            Book = inBook;
            Figure = inFigure;

            LoadImage();

            // Either a plain or an HTML caption enables the caption. This is set after LoadImage,
            // and ShowCaption reads false until it is true.
            HasCaption = Figure.HasCaption() || Figure.HasCaptionHTML();

            DisplayName = Title;
        }

        private void OnViewAttached(object sender, ViewAttachedEventArgs e)
        {
            PersistState.AttachView(e.View, true);
        }

        public PersistState PersistState
        {
            // Created on first use and always with the same "ImageWindow" key for every instance.
            get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "ImageWindow")); }
        }

        public bool ShowToolbar
        {
            get { return fShowToolbar; }
            set
            {
                if (fShowToolbar == value)
                    return;

                fShowToolbar = value;
                NotifyOfPropertyChange(() => ShowToolbar);
            }
        }

        public bool ShowCaption
        {
            // Returns false whenever there is no caption, even if the user's toggle, fShowCaption,
            // is on.
            get { return HasCaption && fShowCaption; }
            set
            {
                if (fShowCaption == value)
                    return;

                fShowCaption = value;
                NotifyOfPropertyChange(() => ShowCaption);
            }
        }

        public bool HasCaption
        {
            get { return fHasCaption; }
            set
            {
                if (fHasCaption == value)
                    return;

                fHasCaption = value;
                NotifyOfPropertyChange(() => HasCaption);
            }
        }

        public string Source
        {
            get { return fSource ?? string.Empty; }
        }

        public string Title
        {
            get
            {
                // The source takes precedence over the figure title; a source "c:\pic.png" gives
                // "c:\pic.png - " followed by the brand name.
                if (fSource != null)
                    return fSource + " - " + fBrand.BrandName;

                if (Figure != null && !string.IsNullOrEmpty(Figure.Title))
                    return Figure.Title + " - " + fBrand.BrandName;

                return fBrand.BrandName;
            }
        }

        public System.Windows.Media.ImageSource Icon
        {
            get
            {
                return fImageResource.GetIconForKind("image", IconSize.Small);
            }
        }

        public bool IsBusy
        {
            get { return fIsBusy; }
            private set
            {
                if (fIsBusy == value)
                    return;

                fIsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public double Progress
        {
            get { return fProgress; }
            set
            {
                fProgress = value;
                NotifyOfPropertyChange(() => Progress);
            } 
        }

        public bool HasMessage
        {
            get { return !string.IsNullOrEmpty(fMessage); }
        }

        public string Message
        {
            get { return fMessage; }
            set
            {
                // HasMessage is notified only when the message crosses between empty and
                // non-empty. A change from "a" to "b" notifies only Message, while a change from
                // "" to "a" notifies both.
                bool hadNoMessage = string.IsNullOrEmpty(fMessage);
                fMessage = value;
                NotifyOfPropertyChange(() => Message);
                if (string.IsNullOrEmpty(fMessage) != hadNoMessage)
                    NotifyOfPropertyChange(() => HasMessage);
            }
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return fImageSource; }
            private set
            {
                // Reference comparison, so assigning the same source object raises no
                // notification.
                if (fImageSource != value)
                {
                    fImageSource = value;
                    NotifyOfPropertyChange(() => Image);
                }
            }
        }

        public double Width
        {
            get { return fWidth; }
            private set
            {
                fWidth = value;
                NotifyOfPropertyChange(() => Width);
            }
        }

        public double Height
        {
            get { return fHeight; }
            private set
            {
                fHeight = value;
                NotifyOfPropertyChange(() => Height);
            } 
        }

        public double ActualWidth { get; private set; }

        public double ActualHeight{ get; private set; }

        public double FitWidth { get; set; }

        public double FitHeight { get; set; }

        public IFigure Figure { get; private set; }

        public IBook Book { get; private set; }

        public void ActualSize()
        {
            // The guards make zoom commands do nothing until an image with a positive size has
            // loaded.
            if (ActualWidth <= 0 || ActualHeight <= 0) return;
            fScale = 1.0;
            Width = ActualWidth;
            Height = ActualHeight;
        }

        public void ZoomIn()
        {
            if (ActualWidth <= 0 || ActualHeight <= 0) return;
            // The factors are not inverses, so zooming in and then out does not restore the size.
            // A 500-pixel-wide image becomes 600 after ZoomIn and 480 after a following ZoomOut.
            fScale *= 1.2f;
            Width = ActualWidth*fScale;
            Height = ActualHeight*fScale;
        }

        public void ZoomOut()
        {
            if (ActualWidth <= 0 || ActualHeight <= 0) return;
            fScale *= 0.8f;
            Width = ActualWidth*fScale;
            Height = ActualHeight*fScale;
        }

        public void ZoomToFit()
        {
            const double Offset = 4.0;
            // FitWidth and FitHeight are set from outside. The offset leaves a 4-pixel margin, and
            // both guards prevent division by zero or a negative scale.
            if (FitWidth <= Offset || FitHeight <= Offset || ActualWidth <= 0 || ActualHeight <= 0) return;
            // The smaller axis ratio wins so the whole image fits. With a fit area of 404x204 and
            // an 800x600 image, the ratios are 400/800 = 0.5 and 200/600 ≈ 0.333, so the result is
            // about 266.7x200.
            fScale = Math.Min((FitWidth - Offset)/ActualWidth, (FitHeight - Offset)/ActualHeight);
            Width = ActualWidth*fScale;
            Height = ActualHeight*fScale;
        }

        public void CopyImageToClipboard()
        {
            try
            {
                if (fImage != null)
                {
                    DataObject data = new DataObject();
                    data.SetData(DataFormats.Bitmap, fImage);
                    // Passing true asks the clipboard to keep the data after the application
                    // exits.
                    Clipboard.SetDataObject(data, true);
                }
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }
        }

        public bool CanToggleCaption
        {
            get { return HasCaption; }
        }

        public void ToggleCaption()
        {
            ShowCaption = !ShowCaption;
        }
        #endregion

        #region Web Image Handling

        // download an image from a server
        private void DownloadImage(string url)
        {
            // IsBusy stays true until OnDownloadEnd runs.
            IsBusy = true;
            fWebGet = new HttpServiceCall(url);
            fWebGet.AsyncTaskProgress += OnDownloadProgress;
            fWebGet.AsyncTaskEnd += OnDownloadEnd;

            // The stream is kept in a field because the Bitmap built from it in OnDownloadEnd
            // needs the stream to stay open for the bitmap's lifetime; OnDeactivate disposes it.
            fMemoryStream = new MemoryStream();
            // When the file is downloaded then we need to handle it
            BinaryWriter writer = new BinaryWriter(fMemoryStream);
            fWebGet.Exec(writer);
        }

        private void OnDownloadEnd(object sender, AsyncTaskEndEventArgs e)
        {
            IsBusy = false;
            // A cancelled download leaves the window empty and shows no error.
            if (e.Cancelled) return;

            if (e.Error != null)
            {
                // an error
                SetError(e.Error);
                return;
            }
            try
            {
                // done
                Message = string.Empty;
                // The stream is rewound because the writer left its position at the end of the
                // downloaded data.
                fMemoryStream.Position = 0;
                fImage = new Bitmap(fMemoryStream);
                ActualHeight = fImage.Height;
                ActualWidth = fImage.Width;
                // Sets the displayed size to the pixel size at scale 1.0 before the image source
                // is assigned.
                ActualSize();
                Image = ImageConvert.BitmapToBitmapSource(fImage);
            }
            catch (Exception ex)
            {
                SetError(ex);
            }
        }

        private void SetError(Exception ex)
        {
            WebException exWeb = ex as WebException;
            var msg = exWeb != null ? exWeb.FormatMessage() : ex.Message;
            // The text is the branded error line, a blank line, and then the detail, which comes
            // from FormatMessage for web errors or from the exception's message for any other
            // error.
            Message = string.Format(Resources.DownloadImageErrorMessage, fBrand.BrandName) + "\n\n" + msg;
        }

        private void OnDownloadProgress(object sender, AsyncTaskProgressEventArgs e)
        {
            // Progress is updated and the progress message shown only once positive progress is
            // reported.
            if (e.Progress > 0)
            {
                Message = Resources.DownloadImageProgress;
                Progress = e.State.Progress;
            }
        }
        #endregion

        #region BookRef image handling
        private void LoadImage()
        {
            // FromFile keeps the file locked until fImage is disposed. The as cast gives null for
            // an image that is not a Bitmap, and in that case nothing is displayed.
            if (fSource != null)
                fImage = System.Drawing.Image.FromFile(fSource) as Bitmap;
            else if (Figure != null)
                fImage = Figure.FullImage as Bitmap;

            if (fImage != null)
            {
                ActualHeight = fImage.Height;
                ActualWidth = fImage.Width;
                ActualSize();
                Image = ImageConvert.BitmapToBitmapSource(fImage);
            }
        }

        private void OnBookRefReleasing(object sender, EventArgs e)
        {
            try
            {
                TryClose();
            }
            catch (NotSupportedException)
            {
                // Expected if the book is being reloaded (i.e. due to font zoom, etc)                
            }
        }
        #endregion

        protected override void OnDeactivate(bool close)
        {
            // The events are unhooked before the download is cancelled, so a completion raised by
            // the cancellation cannot reach OnDownloadEnd after the stream is disposed below.
            base.OnDeactivate(close);

            if (fWebGet != null)
            {
                fWebGet.AsyncTaskProgress -= OnDownloadProgress;
                fWebGet.AsyncTaskEnd -= OnDownloadEnd;

                if (fWebGet.Busy)
                    fWebGet.CancelAsyncTask();
            }

            if (fMemoryStream != null)
            {
                fMemoryStream.Dispose();
                fMemoryStream = null;
            }
            // The figure passed to Init is treated as owned here and is disposed with the window.
            if (Figure != null)
            {
                Figure.Dispose();
                Figure = null;
            }
            // This teardown runs whether or not close is true. fImageSource is cleared without a
            // notification, and clearing Book lets a later Init(book, figure) call load again.
            if (fImage != null)
            {
                fImage.Dispose();
                fImage = null;
                fImageSource = null;
            }
            Book = null;
        }
    }
}
