using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>
    /// The titles of the bookshelf categories chosen (the library, a drive, a collection, highlighters) and, with search
    /// terms, those of them that have the terms in their title or author, their text or their notes; a title found carries
    /// the terms, and its search results when its text has them. BookList hands out the titles found since it was last called.
    /// </summary>
    public class WBookListManager
    {
        private const int kMaxSuggestions = 10;
        private readonly object fLock = new object();
        private readonly List<WNavTreeItem> fResults = new List<WNavTreeItem>();
        private ArrayList fCategories = new ArrayList();
        private WSearchTerms fSearchTerms = new WSearchTerms();
        private int fHandedOut;
        private bool fDisposed;

        public event Action<string> AddAutocompleteResult;
        public event EventHandler ClearAutocompleteResults;

        public ArrayList Categories
        {
            set { fCategories = value ?? new ArrayList(); }
        }

        /// <summary>The terms the next BuildResults looks for; setting them suggests the title and author words the last word begins.</summary>
        public WSearchTerms SearchTerms
        {
            get { return fSearchTerms; }
            set
            {
                fSearchTerms = value ?? new WSearchTerms();
                Suggest();
            }
        }

        /// <summary>Lists the titles of the categories that have the search terms (all of them without terms).</summary>
        public void BuildResults()
        {
            lock (fLock)
            {
                fResults.Clear();
                fHandedOut = 0;
            }
            WSearchTerms terms = new WSearchTerms(fSearchTerms);
            foreach (string url in TitleURLs())
            {
                if (fDisposed)
                {
                    return;
                }
                WNavTreeItem title = WNavTreeItem.ForTitle(url);
                if (terms.IsEmpty() || Matches(title, terms))
                {
                    lock (fLock)
                    {
                        fResults.Add(title);
                    }
                }
            }
        }

        public ArrayList BookList()
        {
            lock (fLock)
            {
                ArrayList list = new ArrayList(fResults.Skip(fHandedOut).ToList());
                fHandedOut = fResults.Count;
                return list;
            }
        }

        /// <summary>The URLs of all the titles the last BuildResults found (handed out or not).</summary>
        public List<string> ResultURLs()
        {
            lock (fLock)
            {
                return fResults.Select(t => t.URL).ToList();
            }
        }

        public void Dispose()
        {
            fDisposed = true;
            AddAutocompleteResult = null;
            ClearAutocompleteResults = null;
        }

        #region titles

        /// <summary>The library's URLs of the categories' titles: a collection's own, a drive's, a highlighter's books, a title's own, else the library's.</summary>
        private List<string> TitleURLs()
        {
            WAssetManager library = WAssetManager.Shared;
            List<string> urls = new List<string>();
            foreach (WNavTreeItem category in fCategories.OfType<WNavTreeItem>())
            {
                List<string> markers = new[] { category }.Concat(category.Items).Where(i => i.Marker != null).Select(i => i.Marker.ID).ToList();
                if (category.IsMarkerItem || category.IsMarkerGroupCategory)
                {
                    urls.AddRange(library.AssetURLs.Where(u => WMarkerDatabase.Current.GetAnnotations(WVBKFileInfo.ISBNForURL(u), NotesSort.kBookSequence)
                        .Any(a => a.MarkerValid && markers.Contains(a.Marker.ID))));
                }
                else if (category.IsManageableCollection)
                {
                    urls.AddRange(category.Items.Select(i => i.URL));
                }
                else if (category.IsOpticalDriveCategory || category.IsRemovableDiskCategory)
                {
                    urls.AddRange(library.AssetURLs.Where(u => library.AssetExists(u) && !library.AssetInLocalLibrary(u)));
                }
                else if (category.URL.Length > 0)
                {
                    urls.Add(category.URL);
                }
                else
                {
                    urls.AddRange(library.AssetURLs);
                }
            }
            return urls.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Title and author words must be in the title or author, note words in a note of the book; the other words in the
        /// book's text (or, for typed text, in the title or author).
        /// </summary>
        private static bool Matches(WNavTreeItem inTitle, WSearchTerms inTerms)
        {
            string label = inTitle.Title + " " + inTitle.Author;
            if (!AllIn(inTerms.TitleAuthor, label))
            {
                return false;
            }
            if (inTerms.Note.Length > 0 && !WMarkerDatabase.Current.GetAnnotations(WVBKFileInfo.ISBNForURL(inTitle.URL), NotesSort.kBookSequence)
                .Any(a => a.Matches(new WSearchTerms { Note = inTerms.Note })))
            {
                return false;
            }
            if (inTerms.Content.Length > 0 && !(inTerms.IsSmart() && AllIn(inTerms.Content, label)))
            {
                WEPUBBook book = new WVBKFileInfo(inTitle.URL).ReadContent();
                WEPUBSearchResults results = book != null ? new WEPUBSearchResults(book, inTerms.Content) : null;
                if (results == null || results.CountResults() == 0)
                {
                    return false;
                }
                inTitle.SearchResults = results;
            }
            inTitle.SearchTerms = inTerms;
            return true;
        }

        private static bool AllIn(string inWords, string inText)
        {
            return WSearchTerms.Split(inWords).All(w => WSearchTerms.Pattern(new[] { w }).IsMatch(inText));
        }

        #endregion

        /// <summary>Offers the words of the library's titles and authors that the last typed word begins.</summary>
        private void Suggest()
        {
            EventHandler clear = ClearAutocompleteResults;
            if (clear != null)
            {
                clear(this, EventArgs.Empty);
            }
            string prefix = fSearchTerms.Smart.Split(' ').Last().Trim('"');
            Action<string> add = AddAutocompleteResult;
            if (add == null || prefix.Length == 0 || !WAssetManager.Shared.Prefs.ShowSearchSuggestions)
            {
                return;
            }
            WAssetManager library = WAssetManager.Shared;
            foreach (string word in library.AssetURLs.SelectMany(u => (library.GetTitle(u) + " " + library.GetCreator(u)).Split(' ', ',', '.', ':'))
                .Where(w => w.Length > prefix.Length && w.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                .Distinct(StringComparer.CurrentCultureIgnoreCase).OrderBy(w => w).Take(kMaxSuggestions))
            {
                add(word);
            }
        }
    }
}
