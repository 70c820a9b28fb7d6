using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Bookshelf.Base
{
    /// <summary>
    /// A node of the library tree: a source category (downloads, locally added, drives, highlighters), a user's
    /// collection, or a title with its book URL; it holds its children.
    /// </summary>
    public class WNavTreeItem
    {
        /// <summary>What a node of the library tree stands for.</summary>
        internal enum ItemKind
        {
            Title,
            Separator,
            Category,
            AllTitlesCategory,
            DownloadsCategory,
            LocallyAddedCategory,
            OpticalDriveCategory,
            RemovableDiskCategory,
            MarkerGroupCategory,
            MarkerItem,
            BookshelfCollection
        }

        private readonly ItemKind fKind;
        private readonly List<WNavTreeItem> fItems = new List<WNavTreeItem>();
        private string fTitle;

        internal WNavTreeItem(ItemKind inKind, string inTitle, string inURL, NavTreeIcon inIcon)
        {
            fKind = inKind;
            fTitle = inTitle ?? string.Empty;
            URL = inURL ?? string.Empty;
            IconType = inIcon;
            Author = string.Empty;
            FolderPath = string.Empty;
            SummaryText = string.Empty;
            CategoryID = -1;
        }

        /// <summary>The source categories of the library that the reader may hide.</summary>
        public static WNavTreeItem HidableSourceItems()
        {
            WNavTreeItem root = new WNavTreeItem(ItemKind.Category, string.Empty, string.Empty, NavTreeIcon.Folder);
            root.fItems.Add(new WNavTreeItem(ItemKind.DownloadsCategory, "Downloads", string.Empty, NavTreeIcon.Folder));
            root.fItems.Add(new WNavTreeItem(ItemKind.LocallyAddedCategory, "Locally Added", string.Empty, NavTreeIcon.Folder));
            root.fItems.Add(new WNavTreeItem(ItemKind.Separator, string.Empty, string.Empty, NavTreeIcon.Undefined));
            root.fItems.Add(new WNavTreeItem(ItemKind.OpticalDriveCategory, "CD/DVD", string.Empty, NavTreeIcon.BlankCd));
            root.fItems.Add(new WNavTreeItem(ItemKind.RemovableDiskCategory, "Removable Disk", string.Empty, NavTreeIcon.BlankDrive));
            root.fItems.Add(new WNavTreeItem(ItemKind.MarkerGroupCategory, "Highlighters", string.Empty, NavTreeIcon.Folder));
            return root;
        }

        /// <summary>A title of the library (a book's URL, a file's path or a web address), with what the library knows of it.</summary>
        internal static WNavTreeItem ForTitle(string inURL)
        {
            WAssetManager library = WAssetManager.Shared;
            string path = library.GetVBKPath(inURL);
            // a file outside the library (an .epub added by its path) names its title and creator as a library book does
            WVBKFileInfo file = library.GetAssetID(inURL) == 0 ? new WVBKFileInfo(inURL, true) : null;
            bool named = file != null && file.Title.Length > 0;
            return new WNavTreeItem(ItemKind.Title, named ? file.Title : library.GetTitle(inURL), inURL, library.IsVitalBook(inURL) ? NavTreeIcon.VitalBook : NavTreeIcon.eBook)
            {
                Author = named ? file.Creator : library.GetCreator(inURL),
                FolderPath = path.Length > 0 ? System.IO.Path.GetDirectoryName(path) : string.Empty
            };
        }

        #region values

        public string Title
        {
            get { return fTitle; }
        }

        public string URL { get; private set; }
        public NavTreeIcon IconType { get; private set; }
        public string Author { get; internal set; }
        public string FolderPath { get; internal set; }
        public string SummaryText { get; internal set; }
        public long LastAccessTime { get; internal set; }
        public int CategoryID { get; internal set; }
        public WSearchTerms SearchTerms { get; internal set; }
        public WEPUBSearchResults SearchResults { get; internal set; }
        public WMarker Marker { get; internal set; }

        public string BaseURL
        {
            get { return new WVSTILink(URL).BaseURL; }
        }

        public string CopyableURL
        {
            get { return URL; }
        }

        public List<WNavTreeItem> Items
        {
            get { return fItems; }
        }

        public bool HasChildren
        {
            get { return fItems.Count > 0; }
        }

        #endregion

        #region kinds

        public bool IsSeparator { get { return fKind == ItemKind.Separator; } }
        public bool IsAllTitlesCategory { get { return fKind == ItemKind.AllTitlesCategory; } }
        public bool IsDownloadsCategory { get { return fKind == ItemKind.DownloadsCategory; } }
        public bool IsLocallyAddedCategory { get { return fKind == ItemKind.LocallyAddedCategory; } }
        public bool IsOpticalDriveCategory { get { return fKind == ItemKind.OpticalDriveCategory; } }
        public bool IsRemovableDiskCategory { get { return fKind == ItemKind.RemovableDiskCategory; } }
        public bool IsMarkerGroupCategory { get { return fKind == ItemKind.MarkerGroupCategory; } }
        public bool IsMarkerItem { get { return fKind == ItemKind.MarkerItem; } }
        public bool IsBookshelfCollection { get { return fKind == ItemKind.BookshelfCollection; } }

        /// <summary>Collections the reader made, and the locally added titles, take and give up titles.</summary>
        public bool IsManageableCollection
        {
            get { return fKind == ItemKind.BookshelfCollection || fKind == ItemKind.LocallyAddedCategory; }
        }

        #endregion

        #region operations

        public bool IsEmpty()
        {
            return fItems.Count == 0;
        }

        public bool ContainsItem(WNavTreeItem inItem)
        {
            return inItem != null && fItems.Any(i => i.URL.Length > 0 ? i.URL == inItem.URL : ReferenceEquals(i, inItem));
        }

        /// <summary>Adds a title (a book's URL, a file's path or a web address) to a collection the reader manages; false when it has it already or takes none.</summary>
        public bool AddItem(string inURL)
        {
            if (!IsManageableCollection || string.IsNullOrEmpty(inURL) || fItems.Any(i => i.URL == inURL))
            {
                return false;
            }
            fItems.Add(ForTitle(inURL));
            return true;
        }

        public void RemoveItem(WNavTreeItem inItem)
        {
            if (IsManageableCollection)
            {
                fItems.RemoveAll(i => ReferenceEquals(i, inItem) || (i.URL.Length > 0 && i.URL == inItem.URL));
            }
        }

        public void RenameCollection(string inTitle)
        {
            if (fKind == ItemKind.BookshelfCollection && !string.IsNullOrWhiteSpace(inTitle))
            {
                fTitle = inTitle.Trim();
            }
        }

        public int CompareTitle(WNavTreeItem inOther)
        {
            return string.Compare(fTitle, inOther.fTitle, StringComparison.CurrentCultureIgnoreCase);
        }

        public int CompareAuthor(WNavTreeItem inOther)
        {
            int result = string.Compare(Author, inOther.Author, StringComparison.CurrentCultureIgnoreCase);
            return result != 0 ? result : CompareTitle(inOther);
        }

        public int CompareKind(WNavTreeItem inOther)
        {
            int result = IconType.CompareTo(inOther.IconType);
            return result != 0 ? result : CompareTitle(inOther);
        }

        /// <summary>A tool tip with the title, author and summary; the rectangle bounds the picture it may get.</summary>
        public WToolTip CreateToolTip(Rectangle inBounds)
        {
            string text = string.Join("\n", new[] { fTitle, Author, SummaryText }.Where(t => !string.IsNullOrEmpty(t)));
            return new WToolTip(text);
        }

        #endregion
    }
}
