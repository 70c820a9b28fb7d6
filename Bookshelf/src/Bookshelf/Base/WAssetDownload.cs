namespace Bookshelf.Base
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// The download queue of library assets, one at a time. An asset is asked of the redirector (RedirectorURL + URL,
    /// answer &lt;download href="..."/&gt;), then its file is downloaded beside its place in the default content folder
    /// and moved there when complete. Each step is a WHttpRequest; the events report it.
    /// </summary>
    public class WAssetDownload
    {
        #region private variables

        private static WAssetDownload fShared;

        private readonly WAssetManager fAssets;
        private readonly WHttpRequestManager fRequests = new WHttpRequestManager();
        private readonly List<Item> fQueue = new List<Item>();
        private readonly object fLock = new object();
        private Item fActive;
        private int fCount;

        private class Item
        {
            public string URL;
            public bool UseBuildServer;
            public WHttpRequest Request;
        }

        #endregion

        #region events

        public event EventHandler<DownloadEventArgs> DownloadAdded;
        public event EventHandler<DownloadEventArgs> DownloadStarted;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<DownloadEventArgs> DownloadSucceeded;
        public event EventHandler<DownloadEventArgs> DownloadFailed;
        public event EventHandler<DownloadEventArgs> DownloadCanceled;
        public event EventHandler<DownloadEventArgs> DownloadEnded;
        public event EventHandler BusyChanged;

        /// <summary>The file of an asset is about to be replaced (books using it must let go of it).</summary>
        public event EventHandler<AssetInstallEventArgs> AssetWillBeInstalled;
        public event EventHandler<AssetInstallEventArgs> AssetInstalled;

        #endregion

        public WAssetDownload() : this(WAssetManager.Shared)
        {
        }

        internal WAssetDownload(WAssetManager inAssets)
        {
            fAssets = inAssets;
            fShared = this;
        }

        internal static WAssetDownload Shared
        {
            get { return fShared ?? new WAssetDownload(); }
        }

        #region queue

        public bool Busy
        {
            get { lock (fLock) { return fActive != null || fQueue.Count > 0; } }
        }

        /// <summary>Downloads added since the queue was last empty.</summary>
        public int Count
        {
            get { lock (fLock) { return fCount; } }
        }

        public int Remaining
        {
            get { lock (fLock) { return fQueue.Count + (fActive == null ? 0 : 1); } }
        }

        public bool IsPendingOrActive(string inURL)
        {
            lock (fLock)
            {
                return Matches(fActive, inURL) || fQueue.Any(i => Matches(i, inURL));
            }
        }

        public void AddDownload(string inURL, bool inUseBuildServer)
        {
            bool wasBusy;
            lock (fLock)
            {
                if (string.IsNullOrEmpty(inURL) || Matches(fActive, inURL) || fQueue.Any(i => Matches(i, inURL)))
                {
                    return;
                }
                wasBusy = fActive != null || fQueue.Count > 0;
                fQueue.Add(new Item { URL = inURL, UseBuildServer = inUseBuildServer });
                fCount++;
            }
            Raise(DownloadAdded, inURL, string.Empty, false);
            if (!wasBusy)
            {
                OnBusyChanged();
            }
            Next();
        }

        /// <summary>Queues each &lt;asset url="..."/&gt; of the document.</summary>
        public void AddDownloadsFromXML(string inXML)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(inXML);
            foreach (XmlElement asset in doc.SelectNodes("//asset[@url]"))
            {
                AddDownload(asset.GetAttribute("url"), false);
            }
        }

        public void Cancel(string inURL)
        {
            Item active;
            lock (fLock)
            {
                Item queued = fQueue.FirstOrDefault(i => Matches(i, inURL));
                if (queued != null)
                {
                    fQueue.Remove(queued);
                }
                active = Matches(fActive, inURL) ? fActive : null;
                if (queued == null && active == null)
                {
                    return;
                }
            }

            if (active != null && active.Request != null)
            {
                active.Request.RequestState = WHttpRequestState.Cancelled;
                return;
            }
            Raise(DownloadCanceled, inURL, string.Empty, false);
            Raise(DownloadEnded, inURL, string.Empty, false);
            if (active != null)
            {
                Done();
            }
            else
            {
                CheckIdle();
            }
        }

        private static bool Matches(Item inItem, string inURL)
        {
            return inItem != null && inItem.URL.Equals(inURL, StringComparison.OrdinalIgnoreCase);
        }

        private void Next()
        {
            Item item;
            lock (fLock)
            {
                if (fActive != null || fQueue.Count == 0)
                {
                    return;
                }
                item = fActive = fQueue[0];
                fQueue.RemoveAt(0);
            }

            Raise(DownloadStarted, item.URL, string.Empty, true);
            string redirector = item.UseBuildServer ? fAssets.InternalRedirectorURL : fAssets.RedirectorURL;
            if (redirector.Length == 0)
            {
                Fail(item, "No download address for this asset", true);
                return;
            }

            string url = redirector.EndsWith("isbn/") ? redirector.Replace("isbn/", "url") + item.URL : redirector + item.URL;
            string token = fAssets.Prefs.GetStringValue("AccessToken", string.Empty);
            if (token.Length > 0)
            {
                url += "?token=" + Uri.EscapeDataString(token);
            }
            Request(item, url, OnRedirectorAnswer);
        }

        private void Request(Item inItem, string inURL, Action<Item, WHttpRequest> inComplete)
        {
            WHttpRequest request = inItem.Request = fRequests.CreateRequest(inURL);
            request.StateChanged += (sender, e) =>
            {
                switch (request.RequestState)
                {
                    case WHttpRequestState.Complete:
                        inComplete(inItem, request);
                        break;
                    case WHttpRequestState.Error:
                    case WHttpRequestState.Failed:
                        Fail(inItem, request.Error, inComplete == OnRedirectorAnswer);
                        break;
                    case WHttpRequestState.Cancelled:
                        DeletePart(inItem);
                        Raise(DownloadCanceled, inItem.URL, string.Empty, false);
                        Raise(DownloadEnded, inItem.URL, string.Empty, false);
                        Done();
                        break;
                }
            };
            if (inComplete != OnRedirectorAnswer)
            {
                request.ResponseLocation = WHttpResponseLocation.Download;
                request.DownloadLocation = Destination(inItem) + ".part";
                request.ProgressChanged += (sender, e) =>
                {
                    var handler = DownloadProgress;
                    if (handler != null)
                    {
                        handler(this, new DownloadProgressEventArgs(inItem.URL, false, 100, (int)(request.GetProgress() * 100)));
                    }
                };
            }
            fRequests.QueueRequest(request.ID);
        }

        private void OnRedirectorAnswer(Item inItem, WHttpRequest inRequest)
        {
            string href = string.Empty;
            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(inRequest.ResponseString);
                var download = (XmlElement)doc.SelectSingleNode("//download[@href]");
                href = download == null ? string.Empty : download.GetAttribute("href");
            }
            catch (XmlException)
            {
            }

            if (href.Length == 0)
            {
                Fail(inItem, "The asset is not available for download", true);
                return;
            }
            Request(inItem, href, OnFileDownloaded);
        }

        private void OnFileDownloaded(Item inItem, WHttpRequest inRequest)
        {
            string destination = Destination(inItem);
            try
            {
                var file = new WOFileRef(destination);
                RaiseInstall(AssetWillBeInstalled, inItem.URL, file);
                if (File.Exists(destination))
                {
                    WEPUBBook.OpenBooks(destination).ForEach(b => b.Release());
                    File.Delete(destination);
                }
                File.Move(inRequest.DownloadLocation, destination);
                fAssets.Refresh();
                RaiseInstall(AssetInstalled, inItem.URL, file);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Fail(inItem, ex.Message, false);
                return;
            }
            Raise(DownloadSucceeded, inItem.URL, string.Empty, false);
            Raise(DownloadEnded, inItem.URL, string.Empty, false);
            Done();
        }

        private void Fail(Item inItem, string inMessage, bool inIsRedirectorCall)
        {
            DeletePart(inItem);
            Raise(DownloadFailed, inItem.URL, inMessage, inIsRedirectorCall);
            Raise(DownloadEnded, inItem.URL, string.Empty, inIsRedirectorCall);
            Done();
        }

        private void Done()
        {
            lock (fLock)
            {
                fActive = null;
            }
            CheckIdle();
            Next();
        }

        private void CheckIdle()
        {
            lock (fLock)
            {
                if (fActive != null || fQueue.Count > 0)
                {
                    return;
                }
                fCount = 0;
            }
            OnBusyChanged();
        }

        /// <summary>The asset's place in the default content folder: the folder followed by the asset URL.</summary>
        private string Destination(Item inItem)
        {
            return Path.Combine(fAssets.Prefs.DefaultContentFolderPath, inItem.URL.TrimStart('/', '\\'));
        }

        private static void DeletePart(Item inItem)
        {
            if (inItem.Request != null && inItem.Request.DownloadLocation.EndsWith(".part") && File.Exists(inItem.Request.DownloadLocation))
            {
                File.Delete(inItem.Request.DownloadLocation);
            }
        }

        private void Raise(EventHandler<DownloadEventArgs> inHandler, string inURL, string inMessage, bool inIsRedirectorCall)
        {
            if (inHandler != null)
            {
                inHandler(this, new DownloadEventArgs(inURL, inMessage, inIsRedirectorCall));
            }
        }

        private void RaiseInstall(EventHandler<AssetInstallEventArgs> inHandler, string inURL, WOFileRef inFile)
        {
            if (inHandler != null)
            {
                inHandler(this, new AssetInstallEventArgs(inURL, inFile));
            }
        }

        private void OnBusyChanged()
        {
            var handler = BusyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Unpacks the resources of a .vbk container into the folder of the same name beside it, so that their paths
        /// ("/name/...") resolve in the library; existing files are replaced only when asked.
        /// </summary>
        public void UnpackContainerResource(string inURL, string inContainerPath, bool inReplace)
        {
            string folder = Path.Combine(Path.GetDirectoryName(inContainerPath), Path.GetFileNameWithoutExtension(inContainerPath));
            string root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
            using (var zip = new ZipArchive(File.OpenRead(inContainerPath), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    string target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase) || (File.Exists(target) && !inReplace))
                    {
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream input = entry.Open())
                    using (Stream output = File.Create(target))
                    {
                        input.CopyTo(output);
                    }
                }
            }
        }
    }
}
