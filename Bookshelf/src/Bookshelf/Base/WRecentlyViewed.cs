namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;

    /// <summary>A book or page the user opened.</summary>
    public class WRecentItem
    {
        public string fURL;
        public string fTitle;

        public WRecentItem(string inURL, string inTitle)
        {
            fURL = inURL;
            fTitle = inTitle;
        }
    }

    /// <summary>
    /// The recently viewed books and pages, newest first, kept in the preferences ("url TAB title" lines).
    /// </summary>
    public class WRecentlyViewed
    {
        private readonly WViewerPrefs fPrefs;

        public WRecentlyViewed() : this(WViewerPrefs.Shared)
        {
        }

        internal WRecentlyViewed(WViewerPrefs inPrefs)
        {
            fPrefs = inPrefs;
        }

        public List<WRecentItem> ItemsList
        {
            get
            {
                var items = new List<WRecentItem>();
                foreach (string line in fPrefs.GetStringValue("RecentlyViewed", string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = line.Split('\t');
                    items.Add(new WRecentItem(parts[0], parts.Length > 1 ? parts[1] : parts[0]));
                }
                return items;
            }
        }

        /// <summary>Puts the item first; a library book is shown by its title, anything else by its address.</summary>
        public void AddRecentItem(string inURL)
        {
            if (string.IsNullOrEmpty(inURL))
            {
                return;
            }

            string title = WAssetManager.Shared.GetTitle(inURL);
            var lines = new List<string> { inURL + "\t" + title.Replace('\t', ' ').Replace('\n', ' ') };
            foreach (WRecentItem item in ItemsList)
            {
                if (lines.Count < fPrefs.MaxRecentlyViewed && item.fURL != inURL)
                {
                    lines.Add(item.fURL + "\t" + item.fTitle);
                }
            }
            fPrefs.SetValue("RecentlyViewed", string.Join("\n", lines.ToArray()));
        }
    }
}
