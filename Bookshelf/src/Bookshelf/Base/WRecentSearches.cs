namespace Bookshelf.Base
{
    using System;
    using System.Collections;

    /// <summary>A search the user ran, newest first in its list.</summary>
    public class WRecentSearch
    {
        public string fTerms;

        public WRecentSearch(string inTerms)
        {
            fTerms = inTerms;
        }
    }

    /// <summary>
    /// The recent searches of the bookshelf ("bookshelf") and of the books ("book"), kept in the preferences.
    /// </summary>
    public class WRecentSearches
    {
        private const int MaxSearches = 10;

        private readonly WViewerPrefs fPrefs;

        public WRecentSearches() : this(WViewerPrefs.Shared)
        {
        }

        internal WRecentSearches(WViewerPrefs inPrefs)
        {
            fPrefs = inPrefs;
        }

        public ArrayList BookshelfSearchList
        {
            get { return GetList("bookshelf"); }
        }

        public ArrayList BookSearchList
        {
            get { return GetList("book"); }
        }

        public void AddRecentlySearched(string inTerms, string inKind)
        {
            if (string.IsNullOrWhiteSpace(inTerms))
            {
                return;
            }

            string terms = inTerms.Trim().Replace('\n', ' ');
            var list = new ArrayList { terms };
            foreach (WRecentSearch search in GetList(inKind))
            {
                if (list.Count < MaxSearches && !search.fTerms.Equals(terms, StringComparison.CurrentCultureIgnoreCase))
                {
                    list.Add(search.fTerms);
                }
            }
            fPrefs.SetValue(Key(inKind), string.Join("\n", (string[])list.ToArray(typeof(string))));
        }

        public void ClearRecentlySearched(string inKind)
        {
            fPrefs.SetValue(Key(inKind), string.Empty);
        }

        private ArrayList GetList(string inKind)
        {
            var list = new ArrayList();
            foreach (string terms in fPrefs.GetStringValue(Key(inKind), string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.Add(new WRecentSearch(terms));
            }
            return list;
        }

        private static string Key(string inKind)
        {
            return "RecentSearches." + inKind;
        }
    }
}
