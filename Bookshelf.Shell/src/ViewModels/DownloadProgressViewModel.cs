/*
 * Tracks a file download for a progress dialog. The constructor resolves the event aggregator and
 * resources from IoC, subscribes, and creates a request manager. A DownloadUpdateEvent then
 * creates, wires and queues a request, whose state and progress events drive Message,
 * ProgressValue and IsComplete. Once the download is complete, ExecuteDownload raises
 * DownloadActivated and closes the screen. Dispose, also reached through Cancel, detaches from the
 * request, unsubscribes from the aggregator, and cancels and disposes the manager.
 */
using System;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
    internal class DownloadProgressViewModel : Screen, IHandle<DownloadUpdateEvent>, IDisposable
    {
        private readonly IEventAggregator fEventAggregator;
        private WHttpRequestManager fDownloadManager;
        private WHttpRequest fWebCall;
        private readonly IResources fRes;
        private string fMessage;
        private string fTitle;
        private bool fIsBusy;
        private bool fProgressIndeterminate;
        private float fProgress;
        private bool fIsComplete;
        private string fActivateText;

        public delegate void DownloadActivationHandler(object sender, DownloadActivationEventArgs args);

        public event DownloadActivationHandler DownloadActivated;

        public DownloadProgressViewModel()
        {
            fEventAggregator = IoC.Get<IEventAggregator>();
            fEventAggregator.Subscribe(this);
            fDownloadManager = new WHttpRequestManager();
            fRes = IoC.Get<IResources>();

            Init();
        }

        public void Dispose()
        {
            // Handlers are removed before the request is disposed, so it no longer calls back into
            // this view model.
            if (fWebCall != null)
            {
                fWebCall.StateChanged -= OnDownloadStateChanged;
                fWebCall.ProgressChanged -= OnDownloadProgressChanged;

                fWebCall.Dispose();
            }
            fEventAggregator.Unsubscribe(this);
            fDownloadManager.CancelAll();
            fDownloadManager.Dispose();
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

        public string Title
        {
            get { return fTitle; }
            private set
            {
                fTitle = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public bool IsBusy
        {
            get { return fIsBusy; }
            private set
            {
                // IsBusy, ProgressIndeterminate, ProgressValue and IsComplete skip equal values,
                // while Message and Title notify on every set.
                if(value == fIsBusy)
                    return;
                fIsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool ProgressIndeterminate
        {
            get { return fProgressIndeterminate; }
            private set
            {
                if(value == fProgressIndeterminate)
                    return;
                fProgressIndeterminate = value;
                NotifyOfPropertyChange(() => ProgressIndeterminate);
            }
        }

        public float ProgressValue
        {
            get { return fProgress; }
            private set
            {
                if (value != fProgress)
                {
                    fProgress = value;
                    NotifyOfPropertyChange(() => ProgressValue);
                }
            }
        }

        public bool IsComplete
        {
            get { return fIsComplete; }
            private set
            {
                if (value != fIsComplete)
                {
                    fIsComplete = value;
                    NotifyOfPropertyChange(() => IsComplete);
                }
            }
        }

        public string ActivateText
        {
            get { return fActivateText; }
            set
            {
                if (value != fActivateText)
                {
                    fActivateText = value;
                    NotifyOfPropertyChange(() => ActivateText);
                }
            }
        }

        public string DownloadLocation
        {
            get { return fWebCall.DownloadLocation; }
        }

        public void Cancel()
        {
            Dispose();
            TryClose();
        }

        /// <summary>
        /// Does nothing until the download has completed; then it notifies listeners and closes.
        /// </summary>
        public void ExecuteDownload()
        {
            if(IsComplete)
            {
                DownloadActivated(this, new DownloadActivationEventArgs());
                TryClose();
            }
        }

        #region IHandle<DownloadUpdateEvent>

        public void Handle(DownloadUpdateEvent evt)
        {
            var uri = evt.URL;
            var words = uri.Split('\\', '/');
            var file = words[words.Length - 1];

            fWebCall = fDownloadManager.CreateRequest(uri);
            // The response is kept as binary and resume is allowed; handlers are attached before
            // queuing, so state changes from the start of the request reach this view model.
            fWebCall.ResponseLocation = WHttpResponseLocation.UseBinary;
            fWebCall.DownloadLocation = evt.Path + "\\" + file;
            fWebCall.StateChanged += OnDownloadStateChanged;
            fWebCall.ProgressChanged += OnDownloadProgressChanged;
            fWebCall.AllowResume = true;
            fDownloadManager.QueueRequest(fWebCall.ID);
        }

        /// <summary>
        /// Reads the state from fWebCall, the most recent request, not from sender; each state maps
        /// to a resource string for Message.
        /// </summary>
        private void OnDownloadStateChanged(object sender, EventArgs args)
        {
            switch (fWebCall.RequestState)
            {
                case WHttpRequestState.Pending:
                    Message = fRes.GetString("DownloadStatePending");
                    break;
                case WHttpRequestState.InProgress:
                    Message = fRes.GetString("DownloadInProgress");
                    break;
                case WHttpRequestState.Complete:
                    Message = fRes.GetString("DownloadComplete");
                    // Completion sets progress to the request's maximum, so the bar reads full
                    // whatever the last progress report was, and IsComplete unlocks
                    // ExecuteDownload.
                    ProgressValue = fWebCall.GetProgressMax();
                    IsComplete = true;
                    break;
                case WHttpRequestState.Error:
                    Message = fRes.GetString("DownloadFailed");
                    break;
                case WHttpRequestState.Cancelled:
                    Message = fRes.GetString("DownloadStateCanceled");
                    break;                
            }
        }

        private void OnDownloadProgressChanged(object sender, EventArgs args)
        {
            ProgressValue = fWebCall.GetProgress();
        }
        #endregion

        private void Init()
        {
            // ProgressValue and IsComplete already hold these defaults, so only IsBusy raises a
            // change notification here.
            ProgressValue = 0f;
            IsBusy = true;
            IsComplete = false;
        }
    }

    public class DownloadActivationEventArgs : EventArgs { }
}
