using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Bookshelf.Core.Interfaces;
using VersOne.Epub;

namespace Bookshelf.Base
{
    /// <summary>
    /// A picture book: a .vbk container whose reading order is its pages. Page labels come from the pages' page
    /// breaks (otherwise their numbers), its outline from the container's table of contents.
    /// </summary>
    public class WVBKPictureBook : IBook
    {
        private readonly WEPUBBook fPages;

        public event EventHandler BookRefReleasing;

        internal WVBKPictureBook(string inPath)
        {
            fPages = new WEPUBBook(inPath);
            fPages.BookRefReleasing += (sender, args) =>
            {
                EventHandler handler = BookRefReleasing;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
        }

        /// <summary>Opens the picture book a vbk: URL names, from the library's content folders.</summary>
        public static WVBKPictureBook GetBook(string inURL)
        {
            string path = WAssetManager.Shared.GetVBKPath(inURL);
            return path.Length > 0 ? new WVBKPictureBook(path) : null;
        }

        internal WEPUBBook Pages
        {
            get { return fPages; }
        }

        #region IBook

        public string Title
        {
            get { return fPages.Title; }
        }

        public string Authors
        {
            get { return fPages.Authors; }
        }

        public string URL
        {
            get { return fPages.URL; }
        }

        public string ISBN
        {
            get { return fPages.ISBN; }
        }

        public Image CoverImage
        {
            get { return fPages.CoverImage; }
        }

        public bool IsDashBook
        {
            get { return false; }
        }

        public bool IsPictureBook
        {
            get { return true; }
        }

        public bool IsEpubBook
        {
            get { return false; }
        }

        public bool HasPageNumbers
        {
            get { return PageCount > 0; }
        }

        #endregion

        public int PageCount
        {
            get { return fPages.Spine.Count; }
        }

        public int CopyDRMLimit
        {
            get { return fPages.CopyDRMLimit; }
        }

        public int PrintDRMLimit
        {
            get { return fPages.PrintDRMLimit; }
        }

        /// <summary>The label printed on a page: its page break's, otherwise its number.</summary>
        public string GetPageLabel(WPDFLocation inLocation)
        {
            WEPUBSpineItem page = inLocation != null ? fPages.SpineItemAt(inLocation.Page) : null;
            if (page == null)
            {
                return string.Empty;
            }
            return page.PageBreaks.Count > 0 ? page.PageBreaks[0].Key : (page.Index + 1).ToString();
        }

        /// <summary>The page with a label; "Cover" is the first page when no page has that label.</summary>
        internal int PageIndexForLabel(string inLabel)
        {
            for (int i = 0; i < PageCount; i++)
            {
                if (string.Equals(GetPageLabel(new WPDFLocation(i)), inLabel, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return PageCount > 0 && string.Equals(inLabel, "Cover", StringComparison.OrdinalIgnoreCase) ? 0 : -1;
        }

        internal string LinkForPage(string inLabel)
        {
            return URL + "#page(" + inLabel + ")";
        }

        internal string OutlineTextForPage(int inPage)
        {
            WEPUBSpineItem page = fPages.SpineItemAt(inPage);
            return page != null ? page.Description : string.Empty;
        }

        public WPDFOutlineNode GetOutlineRoot()
        {
            WPDFOutlineNode root = new WPDFOutlineNode(this, Title, WPDFOutlineRole.WPDFOutlineRoleSection, -1);
            AddOutlineNodes(root, fPages.Epub.Navigation, true);
            return root;
        }

        private void AddOutlineNodes(WPDFOutlineNode inParent, List<EpubNavigationItem> inItems, bool inTopLevel)
        {
            foreach (EpubNavigationItem item in inItems)
            {
                WEPUBSpineItem page = item.Link != null ? fPages.SpineItemForPath(item.Link.ContentFilePath) : null;
                WPDFOutlineRole role = item.NestedItems.Count > 0 ? WPDFOutlineRole.WPDFOutlineRoleSection :
                    inTopLevel ? WPDFOutlineRole.WPDFOutlineRoleChapter :
                    page != null ? WPDFOutlineRole.WPDFOutlineRolePage : WPDFOutlineRole.WPDFOutlineRoleLink;
                WPDFOutlineNode node = new WPDFOutlineNode(this, item.Title, role, page != null ? page.Index : -1);
                inParent.Children.Add(node);
                AddOutlineNodes(node, item.NestedItems, false);
            }
        }

        public WPictureBookSearchResults Search(string inTerms)
        {
            return new WPictureBookSearchResults(this, inTerms);
        }

        public IEnumerable<string> Autocomplete(string inPrefix)
        {
            return fPages.SuggestKeywordsBeginningWith(inPrefix, 10);
        }
    }
}
