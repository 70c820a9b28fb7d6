namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// The library: the .vbk files in the content folders plus the titles of the server's book list, and the
    /// licence the books are read under. An asset's URL is its path below a content folder, e.g. "/9780000000001.vbk".
    /// </summary>
    public class WAssetManager
    {
        #region private variables

        private static WAssetManager fShared;

        private readonly WViewerPrefs fPrefs;
        private readonly string fBookListFile;
        private readonly string[] fStandardFolders;
        private readonly Dictionary<string, DriveType> fDrives = new Dictionary<string, DriveType>(StringComparer.OrdinalIgnoreCase);
        private readonly object fLock = new object();
        private List<Asset> fAssets;
        private bool fMachineValidForLicense;

        private class Asset
        {
            public string URL;
            public string Path;
            public string Title;
            public string Creator;
        }

        #endregion

        public event EventHandler<LibraryFolderEventArgs> LibraryFolderAdded;
        public event EventHandler<LibraryFolderEventArgs> LibraryFolderRemoved;
        public event EventHandler LicenseCleared;

        #region constructors

        public WAssetManager()
            : this(WViewerPrefs.Shared, Path.Combine(WOFileRef.UserDataFolder, "booklist.xml"), new[] { WOFileRef.UserBooksFolder, WOFileRef.SharedBooksFolder })
        {
        }

        /// <summary>A library over the preferences, the file the server's book list is kept in and the standard book folders.</summary>
        internal WAssetManager(WViewerPrefs inPrefs, string inBookListFile, string[] inStandardFolders)
        {
            fPrefs = inPrefs;
            fBookListFile = inBookListFile;
            fStandardFolders = inStandardFolders;
            fShared = this;
        }

        internal static WAssetManager Shared
        {
            get { return fShared ?? new WAssetManager(); }
        }

        internal WViewerPrefs Prefs
        {
            get { return fPrefs; }
        }

        internal string BookListFile
        {
            get { return fBookListFile; }
        }

        #endregion

        #region content folders

        /// <summary>The default content folder, the user's and the shared books folders, added search paths and drives.</summary>
        internal List<string> ContentFolders
        {
            get
            {
                List<string> folders = LocalFolders;
                lock (fLock)
                {
                    folders.AddRange(fDrives.Keys);
                }
                return folders.Select(f => f.TrimEnd('\\', '/')).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
        }

        private List<string> LocalFolders
        {
            get
            {
                var folders = new List<string> { fPrefs.DefaultContentFolderPath };
                folders.AddRange(fStandardFolders);
                folders.AddRange(SearchPaths);
                return folders;
            }
        }

        private List<string> SearchPaths
        {
            get { return fPrefs.GetStringValue("SearchPaths", string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList(); }
        }

        public void AddSearchPath(string inPath)
        {
            List<string> paths = SearchPaths;
            if (string.IsNullOrEmpty(inPath) || paths.Contains(inPath, StringComparer.OrdinalIgnoreCase))
            {
                return;
            }
            paths.Add(inPath);
            fPrefs.SetValue("SearchPaths", string.Join("|", paths));
            OnFolderChanged(LibraryFolderAdded, inPath);
        }

        public void RemoveSearchPath(string inPath)
        {
            List<string> paths = SearchPaths;
            if (paths.RemoveAll(p => p.Equals(inPath, StringComparison.OrdinalIgnoreCase)) == 0)
            {
                return;
            }
            fPrefs.SetValue("SearchPaths", string.Join("|", paths));
            OnFolderChanged(LibraryFolderRemoved, inPath);
        }

        /// <summary>A CD, removable disk or network share: the books at its root join the library.</summary>
        public void AddDrive(string inDrive, DriveType inType)
        {
            lock (fLock)
            {
                if (fDrives.ContainsKey(inDrive))
                {
                    return;
                }
                fDrives.Add(inDrive, inType);
            }
            OnFolderChanged(LibraryFolderAdded, inDrive);
        }

        public void RemoveDrive(string inDrive)
        {
            lock (fLock)
            {
                if (!fDrives.Remove(inDrive))
                {
                    return;
                }
            }
            OnFolderChanged(LibraryFolderRemoved, inDrive);
        }

        /// <summary>The drives added (root, type).</summary>
        internal List<KeyValuePair<string, DriveType>> Drives
        {
            get
            {
                lock (fLock)
                {
                    return fDrives.ToList();
                }
            }
        }

        private void OnFolderChanged(EventHandler<LibraryFolderEventArgs> inHandler, string inFolder)
        {
            Refresh();
            if (inHandler != null)
            {
                inHandler(this, new LibraryFolderEventArgs(inFolder));
            }
        }

        /// <summary>Reads the library again on next use (after a download, a book list or a folder change).</summary>
        internal void Refresh()
        {
            lock (fLock)
            {
                fAssets = null;
            }
        }

        #endregion

        #region assets

        private List<Asset> Assets
        {
            get
            {
                lock (fLock)
                {
                    if (fAssets == null)
                    {
                        fAssets = ReadLibrary();
                    }
                    return fAssets;
                }
            }
        }

        private List<Asset> ReadLibrary()
        {
            var assets = new List<Asset>();
            foreach (string folder in ContentFolders.Where(Directory.Exists))
            {
                foreach (string file in Directory.GetFiles(folder, "*.vbk").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    string url = "/" + Path.GetFileName(file);
                    if (!assets.Any(a => a.URL.Equals(url, StringComparison.OrdinalIgnoreCase)))
                    {
                        var info = new WVBKFileInfo(file, true);
                        assets.Add(new Asset { URL = url, Path = file, Title = info.Title, Creator = info.Creator });
                    }
                }
            }

            foreach (KeyValuePair<string, string> title in ReadBookList())
            {
                Asset asset = assets.FirstOrDefault(a => a.URL.Equals(title.Key, StringComparison.OrdinalIgnoreCase));
                if (asset == null)
                {
                    assets.Add(new Asset { URL = title.Key, Path = string.Empty, Title = title.Value, Creator = string.Empty });
                }
                else if (string.IsNullOrEmpty(asset.Title))
                {
                    asset.Title = title.Value;
                }
            }
            return assets;
        }

        /// <summary>The titles the server's book list names (url, title), as the licence update saved them.</summary>
        internal List<KeyValuePair<string, string>> ReadBookList()
        {
            var titles = new List<KeyValuePair<string, string>>();
            if (!File.Exists(fBookListFile))
            {
                return titles;
            }
            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                doc.Load(fBookListFile);
            }
            catch (XmlException)
            {
                return titles;
            }
            foreach (XmlElement book in doc.SelectNodes("//book[@url]"))
            {
                titles.Add(new KeyValuePair<string, string>(book.GetAttribute("url"), book.GetAttribute("title")));
            }
            return titles;
        }

        private Asset Find(string inURL)
        {
            return Assets.FirstOrDefault(a => a.URL.Equals(inURL, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The URLs of the library's assets, in the order of their IDs (1, 2, ...).</summary>
        internal List<string> AssetURLs
        {
            get { return Assets.Select(a => a.URL).ToList(); }
        }

        public int GetAssetID(string inURL)
        {
            return Assets.FindIndex(a => a.URL.Equals(inURL, StringComparison.OrdinalIgnoreCase)) + 1;
        }

        public string GetURL(int inAssetID)
        {
            List<Asset> assets = Assets;
            return inAssetID > 0 && inAssetID <= assets.Count ? assets[inAssetID - 1].URL : string.Empty;
        }

        public string GetTitle(string inURL)
        {
            Asset asset = Find(inURL);
            return asset != null && !string.IsNullOrEmpty(asset.Title) ? asset.Title : inURL;
        }

        internal string GetCreator(string inURL)
        {
            Asset asset = Find(inURL);
            return asset == null ? string.Empty : asset.Creator;
        }

        public string GetPublicationDate(string inURL)
        {
            return new WVBKFileInfo(GetVBKPath(inURL), true).PublicationDate;
        }

        /// <summary>"url" for a web address, "vbk" for a book, otherwise the file's extension.</summary>
        public string GetKind(string inURL)
        {
            if (inURL.StartsWith("http:", StringComparison.OrdinalIgnoreCase) || inURL.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
            {
                return "url";
            }
            return Path.GetExtension(inURL).TrimStart('.').ToLowerInvariant();
        }

        public bool IsVitalBook(string inURL)
        {
            return GetKind(inURL) == "vbk";
        }

        public bool IsContainer(string inURL)
        {
            return IsVitalBook(inURL) && new WVBKFileInfo(GetVBKPath(inURL), true).IsResourceContainer;
        }

        /// <summary>The full path of the asset's file ("/ISBN.vbk" or a vbk:ISBN link) in the first content folder that has it, or "".</summary>
        public string GetVBKPath(string inURL)
        {
            string isbn = new WVSTILink(inURL).ISBN;
            WOFileRef file = GetFileReference(isbn.Length > 0 ? "/" + isbn + ".vbk" : inURL);
            return file == null ? string.Empty : file.FullPath;
        }

        public bool AssetExists(string inURL)
        {
            return GetVBKPath(inURL).Length > 0;
        }

        public bool AssetInLocalLibrary(string inURL)
        {
            string path = GetVBKPath(inURL);
            return path.Length > 0 && FileInLocalLibrary(path);
        }

        /// <summary>Whether the file lies in a content folder of this computer (not on an added drive).</summary>
        public bool FileInLocalLibrary(string inPath)
        {
            string full = Path.GetFullPath(inPath);
            return LocalFolders.Any(f => full.StartsWith(Path.GetFullPath(f).TrimEnd('\\', '/') + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The System.IO.DriveType of the drive holding the path, as a number (0 when unknown).</summary>
        public int GetDriveTypeForPath(string inPath)
        {
            try
            {
                return (int)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(inPath))).DriveType;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>The file of a path below a content folder ("/9780000000001/images/a.png"), or null.</summary>
        public WOFileRef GetFileReference(string inPath)
        {
            if (string.IsNullOrEmpty(inPath) || inPath.Contains(".."))
            {
                return null;
            }
            string relative = inPath.TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            foreach (string folder in ContentFolders)
            {
                string full = Path.Combine(folder, relative);
                if (File.Exists(full))
                {
                    return new WOFileRef(full);
                }
            }
            return null;
        }

        /// <summary>The .vbk that holds a path: the first part of "/name/..." names "/name.vbk".</summary>
        public WOFileRef FindVitalBookContainer(string inPath)
        {
            string first = (inPath ?? string.Empty).TrimStart('/', '\\').Split('/', '\\')[0];
            return first.Length == 0 ? null : GetFileReference("/" + first + ".vbk");
        }

        /// <summary>Whether the server's build date is later than the one of the book in the library.</summary>
        public bool IsNewerDate(string inURL, string inServerDate)
        {
            DateTime server;
            DateTime local;
            var style = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
            if (!DateTime.TryParse(inServerDate, CultureInfo.InvariantCulture, style, out server))
            {
                return false;
            }
            string built = new WVBKFileInfo(GetVBKPath(inURL), true).BuiltDate;
            return !DateTime.TryParse(built, CultureInfo.InvariantCulture, style, out local) || server > local;
        }

        #endregion

        #region addresses (preferences the server selection sets)

        public string RedirectorURL
        {
            get { return fPrefs.GetStringValue("RedirectorURL", string.Empty); }
        }

        public string InternalRedirectorURL
        {
            get { return fPrefs.GetStringValue("InternalRedirectorURL", string.Empty); }
        }

        #endregion

        #region licence

        // A licence is installed only from a licence update the licence server grants and the engine verifies.
        // The licence server refuses every request, so no licence is installed: each check below refuses.

        public bool MachineValidForLicense
        {
            get { return fMachineValidForLicense; }
            set { fMachineValidForLicense = value; }
        }

        public string MachineCode
        {
            get { return string.Empty; }
        }

        public bool IsDemo
        {
            get { return false; }
        }

        public int LicenseVersion
        {
            get { return 0; }
        }

        public bool ShowStore
        {
            get { return false; }
        }

        public string BundleName
        {
            get { return string.Empty; }
        }

        public string UserAuthToken
        {
            get { return string.Empty; }
        }

        public string EmailAddress
        {
            get { return string.Empty; }
        }

        public string FirstName
        {
            get { return string.Empty; }
        }

        public string LastName
        {
            get { return string.Empty; }
        }

        public string LicensedUser
        {
            get { return string.Empty; }
        }

        public bool HaveLicenseFor(string inURL)
        {
            return false;
        }

        /// <summary>A book without a licence counts as expired.</summary>
        public bool HasExpired(string inURL)
        {
            return !HaveLicenseFor(inURL);
        }

        public void ClearLicense()
        {
            if (File.Exists(WOFileRef.LicenseFile))
            {
                File.Delete(WOFileRef.LicenseFile);
            }
            fMachineValidForLicense = false;
            var handler = LicenseCleared;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
