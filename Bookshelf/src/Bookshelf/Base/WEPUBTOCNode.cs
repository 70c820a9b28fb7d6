using System.Collections.Generic;

namespace Bookshelf.Base
{
    /// <summary>An entry of an EPUB's table of contents: its title, kind, target and children.</summary>
    public class WEPUBTOCNode
    {
        private readonly string fTitle;
        private readonly TOCNodeKind fKind;
        private readonly string fCFI;
        private readonly List<WEPUBTOCNode> fChildren = new List<WEPUBTOCNode>();

        internal WEPUBTOCNode(string inTitle, TOCNodeKind inKind, string inCFI)
        {
            fTitle = inTitle ?? string.Empty;
            fKind = inKind;
            fCFI = inCFI ?? string.Empty;
        }

        public string Title
        {
            get { return fTitle; }
        }

        public TOCNodeKind Kind
        {
            get { return fKind; }
        }

        public string CFI
        {
            get { return fCFI; }
        }

        /// <summary>The CFI without its id assertions, as the reading position sync compares it.</summary>
        public string SyncAdjustedCFI
        {
            get { return System.Text.RegularExpressions.Regex.Replace(fCFI, @"\[[^\]]*\]", string.Empty); }
        }

        public List<WEPUBTOCNode> Children
        {
            get { return fChildren; }
        }
    }
}
