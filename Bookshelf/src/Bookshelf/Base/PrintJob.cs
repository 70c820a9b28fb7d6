using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Bookshelf.Base
{
    /// <summary>
    /// Prints a range of a book's pages on the printer the user picks: the viewer renders the range into the printer's
    /// device context when the job starts, and every sheet carries the footer.
    /// </summary>
    public class PrintJob
    {
        private readonly int fFromIndex;
        private readonly int fToIndex;
        private readonly string fName;

        public PrintJob(string inISBN, int inFromIndex, int inToIndex, string inFromPage, string inToPage, string inTitle)
        {
            fFromIndex = inFromIndex;
            fToIndex = inToIndex;
            fName = string.Format("{0} ({1}) {2}-{3}", inTitle, inISBN, inFromPage, inToPage);
        }

        public event EventHandler<PrintInitEventArgs> PrintJobInit;
        public event EventHandler<PrintJobEventArgs> PrintPageExec;
        public event EventHandler<PrintJobEventArgs> PrintJobEnd;

        /// <summary>Asks for the printer, then prints; false when the user cancelled or nothing could be printed.</summary>
        public bool Start(string inFooter)
        {
            int current = -1;
            int endPage = -1;
            using (PrintDocument doc = new PrintDocument { DocumentName = fName })
            using (PrintDialog dialog = new PrintDialog { Document = doc, UseEXDialog = true })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    doc.PrintPage += (sender, e) =>
                    {
                        if (current < 0)
                        {
                            IntPtr hdc = e.Graphics.GetHdc();
                            PrintInitEventArgs init = new PrintInitEventArgs(hdc, e.MarginBounds, fFromIndex, fToIndex);
                            Raise(PrintJobInit, init);
                            e.Graphics.ReleaseHdc(hdc);
                            if (init.EndPage < fFromIndex)
                            {
                                e.Cancel = true;
                                return;
                            }
                            endPage = init.EndPage;
                            current = fFromIndex;
                        }
                        Raise(PrintPageExec, new PrintJobEventArgs(current));
                        e.Graphics.DrawString(inFooter, SystemFonts.DefaultFont, Brushes.Black, e.MarginBounds.Left, e.MarginBounds.Bottom);
                        e.HasMorePages = ++current <= endPage;
                    };
                    doc.Print();
                }
            }
            Raise(PrintJobEnd, new PrintJobEventArgs(current));
            return current > fFromIndex;
        }

        private void Raise<T>(EventHandler<T> inHandler, T inArgs) where T : EventArgs
        {
            if (inHandler != null)
            {
                inHandler(this, inArgs);
            }
        }
    }

    public sealed class PrintInitEventArgs : EventArgs
    {
        private readonly IntPtr fHDC;
        private readonly Rectangle fBounds;
        private readonly int fPrintRangeStart;
        private readonly int fPrintRangeEnd;

        internal PrintInitEventArgs(IntPtr inHDC, Rectangle inBounds, int inPrintRangeStart, int inPrintRangeEnd)
        {
            fHDC = inHDC;
            fBounds = inBounds;
            fPrintRangeStart = inPrintRangeStart;
            fPrintRangeEnd = inPrintRangeEnd;
            EndPage = -1;
        }

        public IntPtr HDC
        {
            get { return fHDC; }
        }

        public int Left
        {
            get { return fBounds.Left; }
        }

        public int Top
        {
            get { return fBounds.Top; }
        }

        public int Width
        {
            get { return fBounds.Width; }
        }

        public int Height
        {
            get { return fBounds.Height; }
        }

        public int PrintRangeStart
        {
            get { return fPrintRangeStart; }
        }

        public int PrintRangeEnd
        {
            get { return fPrintRangeEnd; }
        }

        /// <summary>The last page the viewer will print; set by the handler of PrintJobInit.</summary>
        public int EndPage { get; set; }
    }

    public sealed class PrintJobEventArgs : EventArgs
    {
        private readonly int fCurrentPage;

        public PrintJobEventArgs(int inCurrentPage)
        {
            fCurrentPage = inCurrentPage;
        }

        /// <summary>The page being printed; -1 when the job never started.</summary>
        public int CurrentPage
        {
            get { return fCurrentPage; }
        }
    }
}
