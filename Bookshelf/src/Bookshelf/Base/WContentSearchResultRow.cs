using System.Collections.Generic;
using System.Drawing;

namespace Bookshelf.Base
{
    /// <summary>A row of in-book search results: a matching title, a document with hits, or one hit.</summary>
    public class WContentSearchResultRow
    {
        private readonly ContentResultType fType;
        private readonly string fTitle;
        private readonly string fText;
        private readonly string fPageLabel;
        private readonly BookLocation fLocation;
        private readonly string fURL;
        private readonly int fIconTag;
        private readonly List<WContentSearchResultRow> fChildren = new List<WContentSearchResultRow>();
        private bool fShowOutline = true;

        internal WContentSearchResultRow(ContentResultType inType, string inTitle, string inText, string inPageLabel,
            BookLocation inLocation, string inURL, int inIconTag)
        {
            fType = inType;
            fTitle = inTitle ?? string.Empty;
            fText = inText ?? string.Empty;
            fPageLabel = inPageLabel ?? string.Empty;
            fLocation = inLocation;
            fURL = inURL ?? string.Empty;
            fIconTag = inIconTag;
        }

        public ContentResultType Type
        {
            get { return fType; }
        }

        /// <summary>The outline title, or the page when the outline is not shown and the row has a page.</summary>
        public string TitleText
        {
            get { return fShowOutline || fPageLabel.Length == 0 ? fTitle : fPageLabel; }
        }

        public string Text
        {
            get { return fText; }
        }

        public string PageNumberText
        {
            get { return fPageLabel; }
        }

        public BookLocation Location
        {
            get { return fLocation; }
        }

        public string URL
        {
            get { return fURL; }
        }

        public object CopyableURL
        {
            get { return fURL; }
        }

        public string URLDescription
        {
            get { return fTitle; }
        }

        public Image Icon
        {
            get { return WIcons.GetImage(fIconTag); }
        }

        public List<WContentSearchResultRow> Children
        {
            get { return fChildren; }
        }

        public bool HasChildren
        {
            get { return fChildren.Count > 0; }
        }

        internal void ShowOutline(bool inShow)
        {
            fShowOutline = inShow;
            foreach (WContentSearchResultRow child in fChildren)
            {
                child.ShowOutline(inShow);
            }
        }
    }
}
