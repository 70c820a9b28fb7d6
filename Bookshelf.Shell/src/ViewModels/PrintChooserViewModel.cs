/*
 * Drives the print range dialog. It binds the from page, to page and page count to a range
 * chooser, shows limits and errors, and shows preview images of the chosen pages. Init stores the
 * book and chooser once and starts the first preview load. Every accepted edit, chooser limit
 * change and view attach goes through SyncFields, which clears the error, raises the bound fields
 * and restarts the preview load. A background task fills VisiblePages when it completes. Rejected
 * input leaves the chooser unchanged and only sets ErrorMessage, which turns CanPrint off. A
 * pending task is cancelled on deactivation and on Continue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Tasks;
using Caliburn.Micro;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
    using Shell = Bookshelf.Shell;
    public class PrintChooserViewModel : Screen
    {
        readonly ILogEx fLog;
        readonly IBrand fBrand;
        readonly WViewerPrefs fPrefs;
        /// <summary>
        /// At most one preview task is live; LoadVisiblePages cancels and disposes the old one
        /// before starting another.
        /// </summary>
        GetPrintData fGetPrintDataTask = null;

        PersistState fPersistState;
        ObservableCollection<PreviewPageViewModel> fVisiblePages;
        ReadOnlyCollection<String> fPages;
        String fErrorMessage;

        public PrintChooserViewModel(ILogEx log, IBrand brand, WViewerPrefs prefs)
        {
            fLog = log;
            fPrefs = prefs;
            fBrand = brand;
            fGetPrintDataTask = null;

            this.ViewAttached += this.OnViewAttached;
            this.AttemptingDeactivation += OnAttemptingDeactivation;
        }

        /// <summary>
        /// Chooser doubles as the initialized flag, so a second call is ignored. The limit handler
        /// is subscribed before the first preview load starts.
        /// </summary>
        public void Init(IBook book, WPrintRangeChooser chooser)
        {
            // Only initialize if not already
            if (Chooser != null)
                return;

            Book = book;
            Chooser = chooser;
            Chooser.PrintLimitsChanged += this.OnPrintLimitsChanged;
            LoadVisiblePages();
        }

        public IBook Book { get; private set; }
        
        public String PrintJobSizeWarning
        {
            get { return Shell.Properties.Resources.PrintJobSizeWarning; }
        }

        void OnPrintLimitsChanged(object sender, EventArgs args)
        {
            this.SyncFields();
        }

        void OnViewAttached(object sender, ViewAttachedEventArgs e)
        {
            // Sets the title from the brand name, then syncs so the view starts with current
            // values.
            this.PersistState.AttachView(e.View, true);
            this.DisplayName = string.Format(Properties.Resources.PrintPreviewTitle, fBrand.BrandName);
            SyncFields();
        }

        void OnAttemptingDeactivation(object sender, DeactivationEventArgs args)
        {
            if (fGetPrintDataTask != null) fGetPrintDataTask.Cancel();
        }

        public PersistState PersistState
        {
            get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "PrintChooserDialog")); }
        }

        public WPrintRangeChooser Chooser { get; private set; }

        public Color BackColor
        {
            get { return ColorUtil.ChangeLightness(SystemColors.HighlightColor, 0.9); }
        }

        public ObservableCollection<PreviewPageViewModel> VisiblePages
        {
            get { return fVisiblePages ?? (fVisiblePages = new ObservableCollection<PreviewPageViewModel>()); }
        }

        public String FromPage
        {
            get { return Chooser.FromPage; }
            // Null is ignored. Trimmed text equal to the current page is skipped unless an error
            // is showing, so re-entering a valid value clears the error through SyncFields. Text
            // the chooser accepts is stored and synced; otherwise only the message changes and the
            // chooser keeps its old page. Example: FromPage "5" with an error showing, input " 5 "
            // trims to "5", validates, and the error clears.
            set
            {
                if (value == null) return;

                var trimmed = value.Trim();

                if (Chooser.FromPage.Equals(trimmed) && !HasError) return;

                String message;

                if (Chooser.ValidatePageLabel(trimmed, out message))
                {
                    Chooser.FromPage = trimmed;
                    SyncFields();
                }
                else
                {
                    ErrorMessage = message;
                }
            }
        }

        public int FromIndex
        {
            get { return Chooser.FromIndex; }
        }

        public String ToPage
        {
            get { return Chooser.ToPage; }
            // Same rules as FromPage, applied to the end of the range.
            set
            {
                if (value == null) return;

                var trimmed = value.Trim();

                if (Chooser.ToPage.Equals(trimmed) && !HasError) return;

                String message;

                if (Chooser.ValidatePageLabel(trimmed, out message))
                {
                    Chooser.ToPage = trimmed;
                    SyncFields();
                }
                else
                {
                    ErrorMessage = message;
                }
            }
        }

        public int ToIndex
        {
            get { return Chooser.ToIndex; }
        }

        public int NumberOfPages
        {
            get { return Chooser.NumberOfPages; }
            // An equal number returns at once; other values are validated as text before the
            // chooser takes them.
            set
            { 
                if(value == Chooser.NumberOfPages) return;

                var numberOfPages = value.ToString();

                String message;

                if (Chooser.ValidateNumberOfPages(numberOfPages, out message))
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

        /// <summary>
        /// Built once from the chooser's page list and cached for later reads.
        /// </summary>
        public ReadOnlyCollection<String> Pages
        {
            get
            {
                if (fPages == null)
                {
                    List<String> list = Chooser.PageList.Cast<string>().ToList();
                    fPages = new ReadOnlyCollection<string>(list);
                }

                return fPages;
            }
        }

        public int PageCount
        {
            get { return this.Pages.Count; }
        }

        /// <summary>
        /// A positive page limit wins; otherwise every index is allowed. Example: limit 0 with
        /// IndexMax 199 gives 200, and limit 10 gives 10.
        /// </summary>
        public int MaxPages
        {
            get
            { 
                return (Chooser.PageLimit > 0) ? Chooser.PageLimit : Chooser.IndexMax + 1;
            }
        }

        public bool CanPrintSelection
        {
            get { return this.Chooser.CanPrintSelection; }
        }

        public bool PrintSelection
        {
            get { return this.Chooser.PrintSelection; }
            set
            {
                if(this.Chooser.PrintSelection != value)
                {
                    this.Chooser.PrintSelection = value;
                    NotifyOfPropertyChange(() => PrintSelection);
                    SyncFields();
                }
            }
        }

        public bool HasPageLimit
        {
            get { return Chooser.HasPageLimit; }
        }

        /// <summary>
        /// Empty when there is no limit. A limit of 1 uses the first resource text, and any other
        /// limit is formatted into the second.
        /// </summary>
        public String DRMLabel
        {
            get
            {
                var text = String.Empty;

                if (Chooser.HasPageLimit)
                {
                    text = Chooser.PageLimit == 1
                               ? Properties.Resources.PrintDRMLimit1
                               : String.Format(Properties.Resources.PrintDRMLimit2, Chooser.PageLimit);
                }

                return text;
            }
        }

        public String PrintManagerLabel
        {
            get
            {
                var text = String.Empty;

                if(!Chooser.CanPrint)
                {
                    text = Properties.Resources.PrintManagerLimit1;
                }

                return text;
            }
        }

        /// <summary>
        /// True whenever ErrorMessage is non-empty; the getter never returns null, so Equals is
        /// always safe here.
        /// </summary>
        public bool HasError
        {
            get { return !ErrorMessage.Equals(String.Empty); }
        }

        public String ErrorMessage
        {
            get { return fErrorMessage ?? String.Empty; }
            // Null is ignored, so a message is cleared only by setting String.Empty. A change
            // raises ErrorMessage, HasError and CanPrint together, since the last two derive from
            // it.
            private set
            {
                if (value != null && !value.Equals(fErrorMessage))
                {
                    fErrorMessage = value;
                    NotifyOfPropertyChange(() => ErrorMessage);
                    NotifyOfPropertyChange(() => HasError);
                    NotifyOfPropertyChange(() => CanPrint);
                }
            }
        }

        /// <summary>
        /// Needs both the chooser's own permission and no pending error.
        /// </summary>
        public bool CanPrint
        {
            get { return this.Chooser.CanPrint && !HasError; }
        }

        public bool RequiresAdditionalScreening
        {
            get
            {
                return Chooser.RequiresAdditionalScreening;
            }
        }

        /// <summary>
        /// Returns true when the text is rejected and an error was set. Unchanged or valid text
        /// returns false and leaves any existing error in place.
        /// </summary>
        public bool ValidateToPage(String value)
        {
            var trimmed = value.Trim();

            if (!Chooser.ToPage.Equals(trimmed))
            {
                String message;

                if (!Chooser.ValidatePageLabel(trimmed, out message))
                {
                    this.ErrorMessage = message;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same inverted result as ValidateToPage: true means an error was set.
        /// </summary>
        public bool ValidateFromPage(String value)
        {
            var trimmed = value.Trim();

            if (!Chooser.FromPage.Equals(trimmed))
            {
                String message;

                if (!Chooser.ValidatePageLabel(trimmed, out message))
                {
                    this.ErrorMessage = message;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears any error, raises each bound field, then restarts the preview so the images match
        /// the new range.
        /// </summary>
        private void SyncFields()
        {
            ErrorMessage = String.Empty; // Force to update

            NotifyOfPropertyChange(() => MaxPages);
            NotifyOfPropertyChange(() => FromPage);
            NotifyOfPropertyChange(() => ToPage);
            NotifyOfPropertyChange(() => NumberOfPages);
            NotifyOfPropertyChange(() => CanPrint);
            NotifyOfPropertyChange(() => DRMLabel);
            NotifyOfPropertyChange(() => PrintManagerLabel);
            LoadVisiblePages();
        }

        /// <summary>
        /// Clears the preview at once, then retires the old task; unsubscribing before disposal
        /// keeps a late completion from adding stale pages. No task starts while either end of the
        /// range is empty, so the preview stays empty.
        /// </summary>
        private void LoadVisiblePages()
        {
            VisiblePages.Clear();

            if (fGetPrintDataTask != null)
            {
                fGetPrintDataTask.Cancel();
                fGetPrintDataTask.Completed -= this.OnGetPrintDataComplete;
                fGetPrintDataTask.Dispose();
                fGetPrintDataTask = null;
            }

            if (String.IsNullOrEmpty(this.FromPage) || String.IsNullOrEmpty(this.ToPage)) return;

            fGetPrintDataTask = new GetPrintData(fLog, this.Book.ISBN, this.FromPage, this.ToPage);
            fGetPrintDataTask.Completed += this.OnGetPrintDataComplete;
            fGetPrintDataTask.RunAsync();
        }

        /// <summary>
        /// Cancels the preview task and closes with a true result; a NotSupportedException from
        /// TryClose is ignored.
        /// </summary>
        public void Continue()
        {
            try
            {
                if (fGetPrintDataTask != null) fGetPrintDataTask.Cancel();
                TryClose(true);
            }
            catch (NotSupportedException) { }
        }

        /// <summary>
        /// Unsubscribes first, so the handler runs once per task. Pages are paired with URLs by
        /// their position in the chooser's visible list, and the loop stops at the first page that
        /// has no URL. Example: four visible pages and three URLs give three previews.
        /// </summary>
        private void OnGetPrintDataComplete(object sender, EventArgs args)
        {
            this.fGetPrintDataTask.Completed -= this.OnGetPrintDataComplete;

            if (Chooser == null) return;

            int index = 0;

            foreach(String text in Chooser.VisiblePageList)
            {
                int pageIndex = index++;

                if (fGetPrintDataTask.PageUrls.Count <= pageIndex) return;

                VisiblePages.Add(new PreviewPageViewModel(pageIndex, text, fGetPrintDataTask.PageUrls[pageIndex]));
            }
        }
    }
}
