using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Bookshelf.Base
{
    /// <summary>
    /// The pages of a book the user chooses to print, kept within the book's print limit: the limit counts every page
    /// printed from the book before (kept in a print log of the user data folder) and a range past it is cut to it.
    /// </summary>
    public class WPrintRangeChooser : IDisposable
    {
        private const int kScreeningPages = 100;
        private readonly string fISBN;
        private readonly ReadOnlyCollection<string> fPages;
        private readonly int fPrintLimit;
        private readonly bool fHasSelection;
        private readonly string fLogFile;
        private int fFrom;
        private int fTo;
        private bool fPrintSelection;
        private bool fHasPrintableArea = true;
        protected bool fRangeChanged;

        /// <param name="inPrintLimit">the pages the book lets print in all, -1 when it sets no limit</param>
        /// <param name="inLogFolder">the folder of the print log (the user data folder)</param>
        internal WPrintRangeChooser(string inISBN, IEnumerable<string> inPageLabels, int inPrintLimit, bool inHasSelection, string inLogFolder)
        {
            fISBN = inISBN;
            fPages = new ReadOnlyCollection<string>(inPageLabels.ToList());
            fPrintLimit = inPrintLimit;
            fHasSelection = inHasSelection;
            fLogFile = Path.Combine(inLogFolder, "printed.xml");
            SetDefaultRange();
        }

        public event EventHandler PrintLimitsChanged;

        #region properties

        public IList<string> PageList
        {
            get { return fPages; }
        }

        public int IndexMax
        {
            get { return fPages.Count - 1; }
        }

        public int FromIndex
        {
            get { return fFrom; }
        }

        public int ToIndex
        {
            get { return fTo; }
        }

        public string FromPage
        {
            get { return fPages.Count > 0 ? fPages[fFrom] : string.Empty; }
            set { SetRange(IndexOf(value), Math.Max(fTo, IndexOf(value))); }
        }

        public string ToPage
        {
            get { return fPages.Count > 0 ? fPages[fTo] : string.Empty; }
            set { SetRange(Math.Min(fFrom, IndexOf(value)), IndexOf(value)); }
        }

        public int NumberOfPages
        {
            get { return fPages.Count > 0 ? fTo - fFrom + 1 : 0; }
            set { SetRange(fFrom, fFrom + value - 1); }
        }

        public IEnumerable<string> VisiblePageList
        {
            get { return fPages.Skip(fFrom).Take(NumberOfPages); }
        }

        public bool HasPageLimit
        {
            get { return fPrintLimit >= 0; }
        }

        /// <summary>The pages still allowed to print (0 when the book sets no limit).</summary>
        public int PageLimit
        {
            get { return HasPageLimit ? Math.Max(0, fPrintLimit - PagesPrinted()) : 0; }
        }

        public bool CanPrint
        {
            get { return fPages.Count > 0 && fHasPrintableArea && (!HasPageLimit || PageLimit > 0); }
        }

        public bool CanPrintSelection
        {
            get { return fHasSelection && CanPrint; }
        }

        public bool PrintSelection
        {
            get { return fPrintSelection && CanPrintSelection; }
            set
            {
                fPrintSelection = value;
                fRangeChanged = true;
            }
        }

        public bool RequiresAdditionalScreening
        {
            get { return !PrintSelection && NumberOfPages > kScreeningPages; }
        }

        #endregion

        #region methods

        public void SetDefaultRange()
        {
            SetRange(0, IndexMax);
        }

        /// <summary>The printer's page in hundredths of an inch; a page without room inside its margins prints nothing.</summary>
        public void SetPageRect(int inWidth, int inHeight, int inLeft, int inTop, int inRight, int inBottom)
        {
            fHasPrintableArea = inWidth - inLeft - inRight > 0 && inHeight - inTop - inBottom > 0;
            RaisePrintLimitsChanged();
        }

        public bool ValidatePageLabel(string inLabel, out string outMessage)
        {
            outMessage = string.Empty;
            if (string.IsNullOrEmpty(inLabel))
            {
                outMessage = "Enter a page to print.";
            }
            else if (IndexOf(inLabel) < 0)
            {
                outMessage = string.Format("This book has no page \"{0}\".", inLabel);
            }
            return outMessage.Length == 0;
        }

        public bool ValidateNumberOfPages(string inNumber, out string outMessage)
        {
            int number;
            outMessage = string.Empty;
            if (!int.TryParse(inNumber, out number) || number < 1)
            {
                outMessage = "Print at least one page.";
            }
            return outMessage.Length == 0;
        }

        /// <summary>The pages just printed count against the book's limit from now on.</summary>
        public void ReportPrintSuccess()
        {
            if (!HasPageLimit)
            {
                return;
            }
            XElement log = Log();
            XElement book = log.Elements("book").FirstOrDefault(e => (string)e.Attribute("isbn") == fISBN);
            if (book == null)
            {
                log.Add(book = new XElement("book", new XAttribute("isbn", fISBN), new XAttribute("pages", 0)));
            }
            book.SetAttributeValue("pages", (int)book.Attribute("pages") + (PrintSelection ? 1 : NumberOfPages));
            Directory.CreateDirectory(Path.GetDirectoryName(fLogFile));
            log.Save(fLogFile);
            SetRange(fFrom, fTo);
            RaisePrintLimitsChanged();
        }

        public void Dispose()
        {
            PrintLimitsChanged = null;
        }

        private int IndexOf(string inLabel)
        {
            for (int i = 0; i < fPages.Count; i++)
            {
                if (string.Equals(fPages[i], inLabel, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>Keeps the range inside the book and cuts it to the pages the limit still allows.</summary>
        private void SetRange(int inFrom, int inTo)
        {
            if (inFrom < 0 || inTo < 0)
            {
                return;
            }
            fFrom = Math.Min(inFrom, Math.Max(IndexMax, 0));
            fTo = Math.Max(fFrom, Math.Min(inTo, IndexMax));
            if (HasPageLimit && NumberOfPages > Math.Max(PageLimit, 1))
            {
                fTo = fFrom + Math.Max(PageLimit, 1) - 1;
            }
            fRangeChanged = true;
        }

        private int PagesPrinted()
        {
            XElement book = Log().Elements("book").FirstOrDefault(e => (string)e.Attribute("isbn") == fISBN);
            return book != null ? (int)book.Attribute("pages") : 0;
        }

        private XElement Log()
        {
            return File.Exists(fLogFile) ? XElement.Load(fLogFile) : new XElement("printed");
        }

        private void RaisePrintLimitsChanged()
        {
            EventHandler handler = PrintLimitsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
