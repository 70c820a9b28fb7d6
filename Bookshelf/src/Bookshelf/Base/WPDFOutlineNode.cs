using System.Collections.Generic;

namespace Bookshelf.Base
{
    /// <summary>An entry of a picture book's outline: its text, role and the page it leads to.</summary>
    public class WPDFOutlineNode
    {
        private readonly WVBKPictureBook fBook;
        private readonly string fText;
        private readonly WPDFOutlineRole fRole;
        private readonly int fPage;
        private readonly List<WPDFOutlineNode> fChildren = new List<WPDFOutlineNode>();

        internal WPDFOutlineNode(WVBKPictureBook inBook, string inText, WPDFOutlineRole inRole, int inPage)
        {
            fBook = inBook;
            fText = inText ?? string.Empty;
            fRole = inRole;
            fPage = inPage;
        }

        public List<WPDFOutlineNode> Children
        {
            get { return fChildren; }
        }

        public bool HasChildren()
        {
            return fChildren.Count > 0;
        }

        public string GetOutlineText()
        {
            return fText;
        }

        public WPDFOutlineRole GetRoleType()
        {
            return fRole;
        }

        public BookLocation GetLocation()
        {
            return fPage >= 0 ? BookLocation.FromPDFLocation(new WPDFLocation(fPage)) : BookLocation.NoLocation;
        }

        public string GetPageLabel()
        {
            return fPage >= 0 ? fBook.GetPageLabel(new WPDFLocation(fPage)) : string.Empty;
        }

        public string GetURL()
        {
            return fPage >= 0 ? fBook.LinkForPage(GetPageLabel()) : string.Empty;
        }

        public object GetCopyableURL()
        {
            return GetURL();
        }

        public void Dispose()
        {
            foreach (WPDFOutlineNode child in fChildren)
            {
                child.Dispose();
            }
            fChildren.Clear();
        }
    }
}
