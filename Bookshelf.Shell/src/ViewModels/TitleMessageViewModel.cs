/*
 * Drives a single banner that tells the user why a book or set of books can't be opened, and
 * offers one action to fix it. SetSearch covers titles that a search reports missing. SetItem
 * checks one selected asset for an expired license, then for a copy stored outside the local
 * library, then for content that needs downloading. Each case fills the message, image, alt text,
 * label and Action together, and the copy and download cases store the affected ids in fTitleList,
 * which their commands walk when run.
 */
using System;
using System.Collections;
using System.Windows.Input;
using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Properties;
using Bookshelf.Shell.Tasks;
using Caliburn.Micro;
using JalreRio.Core;
using NavTreeIcon = Bookshelf.Base.NavTreeIcon;

namespace Bookshelf.Shell.ViewModels
{
    public class TitleMessageViewModel: PropertyChangedBase
    {
        readonly IEventAggregator fEventAggregator;
        readonly CopyFileController fCopyFile;
        readonly ImageResource fImageRes;
        readonly NetworkMonitor fNetMon;
        readonly WAssetDownload fAssetDownload;
        readonly WAssetManager fAssetManager;
        readonly WViewerPrefs fPrefs;
        /// <summary>
        /// Ids the current copy or download Action works on; each case that sets such an action
        /// replaces it, and it is read only when the command runs.
        /// </summary>
        ArrayList fTitleList;
        ICommand fAction;
        string fActionLabel;
        string fMessage;
        ImageSource fImage;
        string fImageAltText;
        string fAutomationLabel;


        public TitleMessageViewModel(IEventAggregator eventAggregator, 
            CopyFileController copyFile,
            ImageResource imageRes,
            NetworkMonitor netMon,
            WAssetDownload assetDownload,
            WAssetManager assetManager,
            WViewerPrefs prefs)
        {
            fEventAggregator = eventAggregator;
            fCopyFile = copyFile;
            fImageRes = imageRes;
            fNetMon = netMon;
            fAssetDownload = assetDownload;
            fAssetManager = assetManager;
            fPrefs = prefs;
        }

        public ICommand Action
        {
            get { return fAction; }
            private set
            {
                fAction = value;
                NotifyOfPropertyChange(() => Action);
            }
        }

        public string ActionLabel
        {
            get { return fActionLabel; }
            private set
            {
                fActionLabel = value;
                NotifyOfPropertyChange(() => ActionLabel);
            }
        }

        public string Message
        {
            get { return fMessage; }
            private set
            {
                fMessage = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public ImageSource Image
        {
            get { return fImage; }
            private set
            {
                fImage = value;
                NotifyOfPropertyChange(() => Image);
            }
        }

        public string ImageAltText
        {
            get { return fImageAltText; }
            private set
            {
                fImageAltText = value;
                NotifyOfPropertyChange(() => ImageAltText);
            }
        }

        public string AutomationLabel
        {
            get { return fAutomationLabel; }
            private set
            {
                fAutomationLabel = value;
                NotifyOfPropertyChange(() => AutomationLabel);
            }
        }

        /// <summary>
        /// Returns false and leaves the banner alone for a null search, an unset search or null
        /// MissingBooks. For example, three missing ids give MissingXBooks formatted with 3 and a
        /// download action over those ids.
        /// </summary>
        public Boolean SetSearch(BookshelfSearch search)
        {
            if (search == null) return false;
            var processed = false;
            if (search.IsSet && search.MissingBooks != null)
            {
                var count = search.MissingBooks.Count;
                if (count == 1)
                {
                    Message = Resources.MissingOneBook;
                }
                else
                {
                    Message = String.Format(Resources.MissingXBooks, search.MissingBooks.Count);
                }
                // Kept as the list DownloadExecute will walk when the user clicks.
                fTitleList = search.MissingBooks;
                Action = new RelayCommand(param => DownloadExecute());
                Image = fImageRes.WarningImage;
                ImageAltText = Resources.WarningIcon;
                ActionLabel = Resources.Download;
                AutomationLabel = Message + " " + Resources.Download;
                processed = true;
            }
            return processed;
        }

        /// <summary>
        /// The expired check runs first and wins: when it fills the banner, AssetIsMissing is not
        /// called. Returns true when either check set a message. False means neither matched, and
        /// the banner keeps whatever values it already had.
        /// </summary>
        public Boolean SetItem(AssetItemViewModel vm)
        {
            var retval = false;
            if (vm == null) return retval;

            if (AssetIsExpired(vm.Data))
            {
                retval = true;
                return retval;
            }
            if (AssetIsMissing(vm.Data))
            {
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Copies each listed book's VBK file into the default content folder under the same file
        /// name; ids without a VBK path are skipped.
        /// </summary>
        private void CopyExecute()
        {
            var rootPath = fPrefs.DefaultContentFolderPath;
            foreach (string id in fTitleList)
            {
                var vbkPath = fAssetManager.GetVBKPath(id);
                if (String.IsNullOrEmpty(vbkPath)) continue;

                // Takes the text after the last backslash, so "D:\Books\abc.vbk" gives "abc.vbk".
                // With no backslash the index is -1 and the whole path is used.
                var fileName = vbkPath.Substring(vbkPath.LastIndexOf("\\", StringComparison.Ordinal) + 1);
                fCopyFile.CopyFile(id, vbkPath, rootPath + "\\" + fileName);

            }
        }

        private void DownloadExecute()
        {
            // Returns without queuing anything when IsOnline(true) reports offline.
            if (!fNetMon.IsOnline(true)) return;

            foreach (var id in fTitleList)
            {
                // ArrayList items are cast back to string for the download queue.
                fAssetDownload.AddDownload((string)id, false);
            }
        }

        private void UpdateLicense()
        {
            // The license update is left to whatever subscribes to UpdateLicenseEvent rather than
            // done here.
            fEventAggregator.Publish(new UpdateLicenseEvent(false));
        }
        /// <summary>
        /// All three must hold: the item is a VitalBook, a license exists for its URL, and
        /// HasExpired is true for its BaseURL. Expiry is checked on BaseURL while the other two
        /// checks use URL. On a match it sets a license-update action and leaves fTitleList
        /// untouched.
        /// </summary>
        private Boolean AssetIsExpired(WNavTreeItem item)
        {
            var retval = false;
            if (fAssetManager.IsVitalBook(item.URL)
                && fAssetManager.HaveLicenseFor(item.URL)
                && fAssetManager.HasExpired(item.BaseURL))
            {
                Message = Resources.BookExpiredLine1 + " " + Resources.BookExpiredLine2;
                ActionLabel = Resources.BookExpiredAcceptText;
                Image = fImageRes.WarningImage;
                ImageAltText = Resources.WarningIcon;
                Action = new RelayCommand(param => UpdateLicense());
                retval = true;
                return retval;
            }
            return retval;
        }

        /// <summary>
        /// Only items with an asset id above zero, a kind other than "url" and no expiry on the URL
        /// are considered. If the asset exists, a copy prompt is set only when its VBK path is
        /// non-empty and outside the local library; an existing asset never gets a download prompt.
        /// If it doesn't exist, a download prompt is set unless a download for it is already
        /// pending or active.
        /// </summary>
        private Boolean AssetIsMissing(WNavTreeItem item)
        {
            var retval = false;
            var kind = fAssetManager.GetKind(item.URL);
            if (fAssetManager.GetAssetID(item.URL) > 0
                && !kind.Equals("url")
                && !fAssetManager.HasExpired(item.URL))
            {
                if (fAssetManager.AssetExists(item.URL))
                {
                    // Holds at most one id; a count above zero just means the copy condition held.
                    var titles = new ArrayList();
                    var vbkPath = fAssetManager.GetVBKPath(item.URL);
                    if (!String.IsNullOrEmpty(vbkPath) && !fAssetManager.FileInLocalLibrary(vbkPath))
                    {
                        titles.Add(item.URL);
                    }
                    if (titles.Count > 0)
                    {
                        var fileRef = new WOFileRef(vbkPath);
                        var path = fileRef.VolumeName;
                        // Without a volume name, the folder part of the full path is shown
                        // instead, so "C:\Books\abc.vbk" yields "C:\Books".
                        if (path == string.Empty)
                        {
                            path = fileRef.FullPath.Substring(0, fileRef.FullPath.LastIndexOf("\\") + 0);
                        }
                        Message = String.Format(Resources.BookOnDrive, path);
                        fTitleList = titles;
                        Action = new RelayCommand(param => CopyExecute());
                        ActionLabel = Resources.Copy;
                        AutomationLabel = String.Format(Resources.BookOnDrive, path) + " " + Resources.Copy;
                        // The drive type code returned for the path picks the icon and alt text;
                        // any code not listed gets the unspecified icon and an empty alt text.
                        switch (fAssetManager.GetDriveTypeForPath(vbkPath))
                        {
                            case 2:
                                Image = fImageRes.GetImage(NavTreeIcon.BlankCd, IconSize.Small);
                                ImageAltText = Resources.RemovableDriveIcon;
                                break;
                            case 3:
                                Image = fImageRes.GetImage(NavTreeIcon.BlankDrive, IconSize.Small);
                                ImageAltText = Resources.HardDriveIcon;
                                break;
                            case 4:
                                Image = fImageRes.GetImage(NavTreeIcon.BlankNetworkDrive, IconSize.Small);
                                ImageAltText = Resources.NetworkDriveIcon;
                                break;
                            case 5:
                                Image = fImageRes.GetImage(NavTreeIcon.BlankDvd, IconSize.Small);
                                ImageAltText = Resources.OpticalDriveIcon;
                                break;
                            case 12:
                                Image = fImageRes.GetImage(NavTreeIcon.BlankIPod, IconSize.Small);
                                ImageAltText = Resources.IPodIcon;
                                break;
                            default:
                                Image = fImageRes.GetImage(NavTreeIcon.Unspecified, IconSize.Small);
                                ImageAltText = string.Empty;
                                break;
                        }
                        retval = true;
                    }
                    return retval;
                }
                if (!fAssetDownload.IsPendingOrActive(item.URL))
                {
                    // A VitalBook that isn't a container gets the book wording; containers and
                    // other kinds get the generic asset wording.
                    if (fAssetManager.IsVitalBook(item.URL)
                        && !fAssetManager.IsContainer(item.URL))
                    {
                        Message = Resources.DownloadBookLine1 + " " + Resources.DownloadAssetLine2;
                    }
                    else
                    {
                        Message = Resources.DownloadAssetLine1 + " " + Resources.DownloadAssetLine2;
                    }
                    fTitleList = new ArrayList {item.URL};
                    Action = new RelayCommand(param => DownloadExecute());
                    Image = fImageRes.WarningImage;
                    ImageAltText = Resources.WarningIcon;
                    ActionLabel = Resources.Download;
                    // Unlike the copy case, the spoken label is the action followed by the asset's
                    // title rather than the message.
                    AutomationLabel = Resources.Download + " " + fAssetManager.GetTitle(item.URL);
                    retval = true;
                }
            }
            return retval;
        }
    }
}
