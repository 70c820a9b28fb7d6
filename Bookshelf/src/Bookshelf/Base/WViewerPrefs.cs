namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// The viewer's preferences: named values kept in one store, saved to "bookshelf.config" in the user's data folder.
    /// </summary>
    public class WViewerPrefs
    {
        #region private variables

        private static WViewerPrefs fShared;

        private readonly string fFile;
        private readonly Dictionary<string, string> fValues = new Dictionary<string, string>();
        private readonly object fLock = new object();

        #endregion

        public event EventHandler<PreferenceEventArgs> PreferenceChanged;

        #region constructors

        public WViewerPrefs() : this(Path.Combine(WOFileRef.UserDataFolder, "bookshelf.config"))
        {
        }

        /// <summary>Preferences kept in the given file; the newest instance is the one the engine uses.</summary>
        public WViewerPrefs(string inFile)
        {
            fFile = inFile;
            Load();
            fShared = this;
        }

        /// <summary>The preferences the engine's own objects read.</summary>
        internal static WViewerPrefs Shared
        {
            get { return fShared ?? new WViewerPrefs(); }
        }

        #endregion

        #region named values

        public bool ValueExists(string inName)
        {
            lock (fLock)
            {
                return fValues.ContainsKey(inName);
            }
        }

        public string GetStringValue(string inName, string inDefault)
        {
            lock (fLock)
            {
                string value;
                return fValues.TryGetValue(inName, out value) ? value : inDefault;
            }
        }

        public int GetIntValue(string inName, int inDefault)
        {
            int value;
            return int.TryParse(GetStringValue(inName, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : inDefault;
        }

        public bool GetBooleanValue(string inName, bool inDefault)
        {
            string value = GetStringValue(inName, null);
            if (value == null)
            {
                return inDefault;
            }
            return value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value == "1";
        }

        public void SetValue(string inName, string inValue)
        {
            lock (fLock)
            {
                string old;
                if (fValues.TryGetValue(inName, out old) && old == inValue)
                {
                    return;
                }
                fValues[inName] = inValue ?? string.Empty;
            }

            var handler = PreferenceChanged;
            if (handler != null)
            {
                handler(this, new PreferenceEventArgs(inName));
            }
        }

        public void SetValue(string inName, int inValue)
        {
            SetValue(inName, inValue.ToString(CultureInfo.InvariantCulture));
        }

        public void SetValue(string inName, bool inValue)
        {
            SetValue(inName, inValue ? "true" : "false");
        }

        #endregion

        #region load and save

        public void Save()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("preferences");
            doc.AppendChild(root);
            lock (fLock)
            {
                foreach (KeyValuePair<string, string> pair in fValues)
                {
                    XmlElement pref = doc.CreateElement("pref");
                    pref.SetAttribute("name", pair.Key);
                    pref.InnerText = pair.Value;
                    root.AppendChild(pref);
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fFile)));
            doc.Save(fFile);
        }

        private void Load()
        {
            if (!File.Exists(fFile))
            {
                return;
            }

            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                doc.Load(fFile);
            }
            catch (XmlException)
            {
                return; // a damaged file leaves the defaults in place
            }

            foreach (XmlElement pref in doc.SelectNodes("/preferences/pref"))
            {
                fValues[pref.GetAttribute("name")] = pref.InnerText;
            }
        }

        #endregion

        #region typed preferences

        public WBibliographicFormatEnum BibliographicFormatPref
        {
            get { return (WBibliographicFormatEnum)GetIntValue("BibliographicFormat", (int)WBibliographicFormatEnum.MLA); }
            set { SetValue("BibliographicFormat", (int)value); }
        }

        public bool BookmarkSync
        {
            get { return GetBooleanValue("BookmarkSync", true); }
            set { SetValue("BookmarkSync", value); }
        }

        public bool BookshelfDebug
        {
            get { return GetBooleanValue("BookshelfDebug", false); }
        }

        public bool BrowserDebug
        {
            get { return GetBooleanValue("BrowserDebug", false); }
            set { SetValue("BrowserDebug", value); }
        }

        public bool CoverViewEnabled
        {
            get { return GetBooleanValue("CoverViewEnabled", true); }
            set { SetValue("CoverViewEnabled", value); }
        }

        /// <summary>The folder books are downloaded to (no trailing separator); asset URLs are appended to it.</summary>
        public string DefaultContentFolderPath
        {
            get { return (GetStringValue("DefaultContentFolderPath", null) ?? WOFileRef.UserBooksFolder).TrimEnd('\\', '/'); }
            set { SetValue("DefaultContentFolderPath", value); }
        }

        /// <summary>The default content folder when it can be written to, otherwise the user's own books folder.</summary>
        public string WritableContentFolderPath
        {
            get
            {
                string folder = DefaultContentFolderPath;
                try
                {
                    Directory.CreateDirectory(folder);
                    string probe = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".tmp");
                    File.WriteAllText(probe, string.Empty);
                    File.Delete(probe);
                    return folder;
                }
                catch (Exception)
                {
                    return WOFileRef.UserBooksFolder;
                }
            }
        }

        public int DownloadHistoryMaxDays
        {
            get { return GetIntValue("DownloadHistoryMaxDays", 30); }
            set { SetValue("DownloadHistoryMaxDays", value); }
        }

        public bool DownloadNotifications
        {
            get { return GetBooleanValue("DownloadNotifications", true); }
            set { SetValue("DownloadNotifications", value); }
        }

        public bool EPUBPreferFacing
        {
            get { return GetBooleanValue("EPUBPreferFacing", false); }
            set { SetValue("EPUBPreferFacing", value); }
        }

        public bool IncludeBibliographicInfo
        {
            get { return GetBooleanValue("IncludeBibliographicInfo", true); }
            set { SetValue("IncludeBibliographicInfo", value); }
        }

        public bool Logging
        {
            get { return GetBooleanValue("Logging", false); }
            set { SetValue("Logging", value); }
        }

        public int MaxRecentlyViewed
        {
            get { return GetIntValue("MaxRecentlyViewed", 10); }
            set { SetValue("MaxRecentlyViewed", value); }
        }

        public bool OverrideLanguage
        {
            get { return GetBooleanValue("OverrideLanguage", false); }
            set { SetValue("OverrideLanguage", value); }
        }

        /// <summary>A culture name; the system's UI language until one is chosen.</summary>
        public string PreferredLanguage
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return GetStringValue("PreferredLanguage", name.Length > 0 ? name : "en-US");
            }
            set { SetValue("PreferredLanguage", value); }
        }

        public bool PreferVbkLinkFormat
        {
            get { return GetBooleanValue("PreferVbkLinkFormat", false); }
            set { SetValue("PreferVbkLinkFormat", value); }
        }

        public bool RememberMe
        {
            set { SetValue("RememberMe", value); }
        }

        public bool ShowCaret
        {
            get { return GetBooleanValue("ShowCaret", false); }
            set { SetValue("ShowCaret", value); }
        }

        public bool ShowSearchSuggestions
        {
            get { return GetBooleanValue("ShowSearchSuggestions", true); }
            set { SetValue("ShowSearchSuggestions", value); }
        }

        public bool SilentBrowser
        {
            get { return GetBooleanValue("SilentBrowser", true); }
            set { SetValue("SilentBrowser", value); }
        }

        public bool SoftwareRendering
        {
            get { return GetBooleanValue("SoftwareRendering", false); }
            set { SetValue("SoftwareRendering", value); }
        }

        public bool SyncingEnabled
        {
            get { return GetBooleanValue("SyncingEnabled", true); }
            set { SetValue("SyncingEnabled", value); }
        }

        #endregion

        #region reading colours (kept as #AARRGGBB)

        public System.Windows.Media.Color BookTextColor
        {
            get { return GetColor("BookTextColor", "#FF000000"); }
            set { SetColor("BookTextColor", value); }
        }

        public System.Windows.Media.Color BookBackgroundColor
        {
            get { return GetColor("BookBackgroundColor", "#FFFFFFFF"); }
            set { SetColor("BookBackgroundColor", value); }
        }

        public System.Windows.Media.Color LinkTextColor
        {
            get { return GetColor("LinkTextColor", "#FF0000EE"); }
            set { SetColor("LinkTextColor", value); }
        }

        public System.Windows.Media.Color FigureBackColor
        {
            get { return GetColor("FigureBackColor", "#FFFFFFFF"); }
            set { SetColor("FigureBackColor", value); }
        }

        public System.Windows.Media.Color FigureBorderColor
        {
            get { return GetColor("FigureBorderColor", "#FFC0C0C0"); }
            set { SetColor("FigureBorderColor", value); }
        }

        public System.Windows.Media.Color BlockBackColor
        {
            get { return GetColor("BlockBackColor", "#FFF4F4F4"); }
            set { SetColor("BlockBackColor", value); }
        }

        public System.Windows.Media.Color BlockBorderColor
        {
            get { return GetColor("BlockBorderColor", "#FFC0C0C0"); }
            set { SetColor("BlockBorderColor", value); }
        }

        public System.Windows.Media.Color BoxBackColor
        {
            get { return GetColor("BoxBackColor", "#FFEEF3F8"); }
            set { SetColor("BoxBackColor", value); }
        }

        public System.Windows.Media.Color BoxBorderColor
        {
            get { return GetColor("BoxBorderColor", "#FF8AA4C0"); }
            set { SetColor("BoxBorderColor", value); }
        }

        private System.Windows.Media.Color GetColor(string inName, string inDefault)
        {
            uint argb;
            string text = GetStringValue(inName, inDefault).TrimStart('#');
            if (!uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                argb = uint.Parse(inDefault.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        private void SetColor(string inName, System.Windows.Media.Color inColor)
        {
            SetValue(inName, string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", inColor.A, inColor.R, inColor.G, inColor.B));
        }

        #endregion
    }
}
