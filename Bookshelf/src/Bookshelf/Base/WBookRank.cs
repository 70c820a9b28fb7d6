namespace Bookshelf.Base
{
    using System.Collections;

    /// <summary>
    /// The menu of titles related to a book: a separator, then the other library titles by the same author.
    /// Each entry is a WBookRank naming an asset (AssetID) or, for a group, holding Items.
    /// </summary>
    public class WBookRank
    {
        private readonly ArrayList fItems = new ArrayList();
        private readonly string fText = string.Empty;
        private readonly int fAssetID = -1;
        private readonly bool fIsSeparator;

        public WBookRank(string inURL)
        {
            WAssetManager assets = WAssetManager.Shared;
            string creator = assets.GetCreator(inURL);
            if (creator.Length == 0)
            {
                return;
            }

            foreach (string url in assets.AssetURLs)
            {
                if (url != inURL && assets.GetCreator(url) == creator)
                {
                    if (fItems.Count == 0)
                    {
                        fItems.Add(new WBookRank(string.Empty, -1, true));
                    }
                    fItems.Add(new WBookRank(assets.GetTitle(url), assets.GetAssetID(url), false));
                }
            }
        }

        private WBookRank(string inText, int inAssetID, bool inIsSeparator)
        {
            fText = inText;
            fAssetID = inAssetID;
            fIsSeparator = inIsSeparator;
        }

        public ArrayList Items
        {
            get { return fItems; }
        }

        public bool HasChildren
        {
            get { return fItems.Count > 0; }
        }

        public bool IsSeparator
        {
            get { return fIsSeparator; }
        }

        public string Text
        {
            get { return fText; }
        }

        public int AssetID
        {
            get { return fAssetID; }
        }

        /// <summary>No entry names a collection here.</summary>
        public int CategoryID
        {
            get { return -1; }
        }
    }
}
