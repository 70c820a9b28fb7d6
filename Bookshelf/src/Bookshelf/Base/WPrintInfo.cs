using System.Collections.Generic;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>What an EPUB book shown for printing reports: its page labels, its print limit and whether text is selected.</summary>
    public class WPrintInfo
    {
        private readonly List<string> fPageLabels;
        private readonly int fPrintLimit;
        private readonly bool fHasSelection;

        /// <param name="inPrintLimit">the book's print limit (its PrintDRMLimit), -1 when it sets none</param>
        public WPrintInfo(IEnumerable<string> inPageLabels, int inPrintLimit, bool inHasSelection)
        {
            fPageLabels = inPageLabels.ToList();
            fPrintLimit = inPrintLimit;
            fHasSelection = inHasSelection;
        }

        internal List<string> PageLabels
        {
            get { return fPageLabels; }
        }

        internal int PrintLimit
        {
            get { return fPrintLimit; }
        }

        internal bool HasSelection
        {
            get { return fHasSelection; }
        }
    }
}
