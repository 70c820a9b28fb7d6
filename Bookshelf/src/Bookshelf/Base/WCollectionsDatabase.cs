namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The user's collections file ("collections.xml" in the user's data folder): the titles added locally and the
    /// reader's own collections; put aside per user at sign-out and brought back at the user's next sign-in.
    /// </summary>
    public static class WCollectionsDatabase
    {
        private static readonly object fLock = new object();
        private static List<WNavTreeItem> fCollections;

        private static string Current
        {
            get { return Path.Combine(WOFileRef.UserDataFolder, "collections.xml"); }
        }

        private static string Archive(Guid inUser)
        {
            return Path.Combine(WOFileRef.UserDataFolder, "collections." + inUser.ToString("N") + ".xml");
        }

        public static void ArchiveCollectionsDatabase(Guid inUser)
        {
            lock (fLock)
            {
                Move(Current, Archive(inUser));
                fCollections = null;
            }
        }

        public static void RestoreCollectionsDatabase(Guid inUser)
        {
            lock (fLock)
            {
                Move(Archive(inUser), Current);
                fCollections = null;
            }
        }

        /// <summary>
        /// The bookshelf's collections: Welcome, All Titles, then the sources the preferences show
        /// ("collection_visibility." + title, 1 shows): Downloads, Locally Added, a category for each CD/DVD and
        /// removable disk the library has, the highlighter groups; then the reader's own collections.
        /// </summary>
        public static WNavTreeItem GetCollections()
        {
            WViewerPrefs prefs = WViewerPrefs.Shared;
            List<WNavTreeItem> collections = Collections;
            var root = new WNavTreeItem(WNavTreeItem.ItemKind.Category, string.Empty, string.Empty, NavTreeIcon.Folder);
            root.Items.Add(new WNavTreeItem(WNavTreeItem.ItemKind.Category, WLocalizeStringRequest.Localize("Welcome", "Welcome"), string.Empty, NavTreeIcon.BookshelfGroup));
            root.Items.Add(new WNavTreeItem(WNavTreeItem.ItemKind.AllTitlesCategory, WLocalizeStringRequest.Localize("AllTitles", "All Titles"), string.Empty, NavTreeIcon.BookshelfGroup));
            foreach (WNavTreeItem source in WNavTreeItem.HidableSourceItems().Items)
            {
                if (source.IsSeparator || prefs.GetIntValue("collection_visibility." + source.Title, 1) != 1)
                {
                    continue;
                }
                if (source.IsLocallyAddedCategory)
                {
                    root.Items.Add(collections[0]);
                }
                else if (source.IsMarkerGroupCategory)
                {
                    root.Items.AddRange(WMarker.GetGroupedMarkers().Items);
                }
                else if (source.IsOpticalDriveCategory || source.IsRemovableDiskCategory)
                {
                    root.Items.AddRange(Drives(source));
                }
                else
                {
                    root.Items.Add(source);
                }
            }
            root.Items.AddRange(collections.Skip(1));
            return root;
        }

        /// <summary>Keeps the titles of Locally Added and the reader's collections in the file.</summary>
        public static void SaveCollections()
        {
            lock (fLock)
            {
                if (fCollections == null)
                {
                    return;
                }
                new XElement("collections", fCollections.Select(c => new XElement("collection",
                    new XAttribute("title", c.IsLocallyAddedCategory ? string.Empty : c.Title),
                    c.Items.Select(i => new XElement("item", new XAttribute("url", i.URL)))))).Save(Current);
            }
        }

        /// <summary>Drops a collection of the reader's and keeps the rest.</summary>
        public static void RemoveCollection(WNavTreeItem inCollection)
        {
            lock (fLock)
            {
                if (fCollections != null && inCollection.IsBookshelfCollection && fCollections.Remove(inCollection))
                {
                    SaveCollections();
                }
            }
        }

        /// <summary>Locally Added first, then the reader's collections, as the file keeps them.</summary>
        private static List<WNavTreeItem> Collections
        {
            get
            {
                lock (fLock)
                {
                    if (fCollections != null)
                    {
                        return fCollections;
                    }
                    List<XElement> saved = new List<XElement>();
                    try
                    {
                        saved = XElement.Load(Current).Elements("collection").ToList();
                    }
                    catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
                    {
                        // no collections yet
                    }
                    fCollections = new List<WNavTreeItem> { WNavTreeItem.HidableSourceItems().Items.First(i => i.IsLocallyAddedCategory) };
                    foreach (XElement element in saved)
                    {
                        string title = (string)element.Attribute("title") ?? string.Empty;
                        WNavTreeItem collection = title.Length == 0 ? fCollections[0]
                            : new WNavTreeItem(WNavTreeItem.ItemKind.BookshelfCollection, title, string.Empty, NavTreeIcon.Folder_Custom);
                        foreach (XElement item in element.Elements("item"))
                        {
                            collection.AddItem((string)item.Attribute("url"));
                        }
                        if (collection != fCollections[0])
                        {
                            fCollections.Add(collection);
                        }
                    }
                    return fCollections;
                }
            }
        }

        private static IEnumerable<WNavTreeItem> Drives(WNavTreeItem inSource)
        {
            DriveType type = inSource.IsOpticalDriveCategory ? DriveType.CDRom : DriveType.Removable;
            WNavTreeItem.ItemKind kind = inSource.IsOpticalDriveCategory ? WNavTreeItem.ItemKind.OpticalDriveCategory : WNavTreeItem.ItemKind.RemovableDiskCategory;
            foreach (KeyValuePair<string, DriveType> drive in WAssetManager.Shared.Drives.Where(d => d.Value == type))
            {
                string label = string.Empty;
                try
                {
                    label = new DriveInfo(drive.Key).VolumeLabel;
                }
                catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException)
                {
                    // a drive that cannot be asked is shown by its name
                }
                yield return new WNavTreeItem(kind, label.Length > 0 ? label : drive.Key, string.Empty, inSource.IconType) { FolderPath = drive.Key };
            }
        }

        private static void Move(string inFrom, string inTo)
        {
            if (!File.Exists(inFrom))
            {
                return;
            }
            if (File.Exists(inTo))
            {
                File.Delete(inTo);
            }
            File.Move(inFrom, inTo);
        }
    }
}
