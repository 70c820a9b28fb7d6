/*
 * Runs a license update for the stored credentials and shows its progress through bindable title,
 * message, progress and busy properties. GetLicense creates a WLicenseUpdate, hooks five handlers
 * and starts it. The error, cancel and finish paths all end in CleanupLicenseUpdate, which unhooks
 * the handlers, disposes the updater and clears IsBusy. Status changes are published as
 * UpdateLicenseStatusEvent, and follow-up dialogs are queued on the application dispatcher. IsBusy
 * keeps a second update from starting while one, or some of its closing dialogs, is still in
 * progress.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class UpdateLicenseViewModel : PropertyChangedBase
    {
        readonly ILogEx fLog;
        readonly IEventAggregator fEventAggregator;
        readonly IBrand fBrand;
        readonly ImageResource fImageRes;
        readonly LicenseService fLicenseService;
        readonly WAssetManager fAssetManager;
        /// <summary>
        /// Non-null only from GetLicense starting an update until CleanupLicenseUpdate.
        /// </summary>
        WLicenseUpdate fLicenseUpdate;

        public UpdateLicenseViewModel(ILogEx log,
            IEventAggregator eventAggregator, 
            IBrand brand, 
            ImageResource imageRes, 
            LicenseService licenseService,
            WAssetManager assetManager)
        {
            fLog = log;
            fEventAggregator = eventAggregator;
            fBrand = brand;
            fImageRes = imageRes;
            fLicenseService = licenseService;
            fAssetManager = assetManager;
        }

        /// <summary>
        /// While busy with a running update this only asks it to cancel, and the Canceled handler
        /// does the cleanup. Busy without an updater happens while the missing machine code dialog
        /// is pending; that state is ended here directly. When not busy, nothing happens.
        /// </summary>
        public void Cancel()
        {
            if (IsBusy)
            {
                if (fLicenseUpdate != null)
                {
                    fLicenseUpdate.Cancel();
                }
                else
                {
                    IsBusy = false;
                    fEventAggregator.Publish(new UpdateLicenseStatusEvent(this, UpdateLicenseState.Dismissed));
                }
            }
        }

        Boolean fIsBusy;
        public Boolean IsBusy
        {
            get { return fIsBusy; }
            private set
            {
                if (value != fIsBusy)
                {
                    fIsBusy = value;
                    NotifyOfPropertyChange(() => IsBusy);
                }
            }
        }

        Boolean fProgressIndeterminate;
        public Boolean ProgressIndeterminate
        {
            get { return fProgressIndeterminate; }
            private set
            {
                if (value != fProgressIndeterminate)
                {
                    fProgressIndeterminate = value;
                    NotifyOfPropertyChange(() => ProgressIndeterminate);
                }
            }
        }

        float fProgress;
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

        string fTitle;
        public string Title
        {
            get { return fTitle; }
            // Null assignments are ignored here and in Message and CancelText, so each keeps its
            // last text.
            private set
            {
                if (value != null && !value.Equals(fTitle))
                {
                    fTitle = value;
                    NotifyOfPropertyChange(() => Title);
                }
            }
        }

        string fMessage;
        public string Message
        {
            get { return fMessage; }
            private set
            {
                if (value != null && !value.Equals(fMessage))
                {
                    fMessage = value;
                    NotifyOfPropertyChange(() => Message);
                }
            }
        }

        string fCancelText;
        public string CancelText
        {
            get { return fCancelText; }
            private set
            {
                if (value != null && !value.Equals(fCancelText))
                {
                    fCancelText = value;
                    NotifyOfPropertyChange(() => CancelText);
                }
            }
        }

        /// <summary>
        /// Passed on when the error handler asks for the update to run again after a password
        /// failure.
        /// </summary>
        public Boolean NeedFullMetadataImport { get; set; }
        
        void OnLicenseUpdateStarted(object sender, EventArgs e)
        {
            ProgressIndeterminate = true;
            fEventAggregator.Publish(new UpdateLicenseStatusEvent(this, UpdateLicenseState.Started));
        }

        void OnLicenseUpdateProgress(LicenseUpdateProgressEventArgs pea)
        {
            Message = pea.Message;
            // Determinate only with a positive Max and a non-negative Pos; for example, Pos 25 of
            // Max 100 gives 0.25. Otherwise the bar goes indeterminate.
            if (pea.Max > 0 && pea.Pos >= 0)
            {
                ProgressIndeterminate = false;
                ProgressValue = (float) pea.Pos/(float) pea.Max;
            }
            else
            {
                ProgressIndeterminate = true;
            }
        }

        void OnLicenseUpdateError(LicenseUpdateErrorEventArgs eea)
        {
            var restart = false;
            try
            {
                ProgressIndeterminate = true;
                Title = Resources.NetworkErrorCaption;
                Message = eea.Message;
                CancelText = Resources.OK;
                fLog.Error(eea.Message);
                fEventAggregator.Publish(new UpdateLicenseStatusEvent(this, UpdateLicenseState.Error));

                // A case-sensitive match on the error text picks the restart path: the stored
                // password is cleared and the update is requested again. Any other error gets a
                // warning dialog instead.
                if (eea.Message.Contains("password"))
                {
                    fLicenseService.ClearPassword();
                    restart = true;
                }
                else
                {
                    // Queued on the dispatcher, so the dialog opens after this handler returns,
                    // with the captured error message as its description.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            var vm = IoC.Get<MessageViewModel>();
                            vm.DisplayName = Resources.NetworkErrorCaption;
                            vm.Instruction = String.Format(Resources.UpdateBookListFailed, fBrand.BrandName);
                            vm.Description = eea.Message;
                            vm.AcceptText = String.Empty;
                            vm.CancelText = Resources.OK;
                            vm.Image = fImageRes.SystemIconsWarning;
                            vm.ImageAltText = Resources.WarningIcon;
                            IoC.Get<IWindowManager>().ShowDialog(vm, null, null);
                        }));
                }
            }
            finally
            {
                CleanupLicenseUpdate();
            }
            // Published after the finally block, so the old updater is already detached and IsBusy
            // is false when the new request goes out.
            if (restart)
            {
                fEventAggregator.Publish(new UpdateLicenseEvent(NeedFullMetadataImport));
            }
        }

        void OnLicenseUpdateCanceled(object sender, EventArgs e)
        {
            try
            {
                ProgressIndeterminate = true;
                Message = Resources.LicenseDownloadAborted;
                fEventAggregator.Publish(new UpdateLicenseStatusEvent(this, UpdateLicenseState.Dismissed));
            }
            finally
            {
                CleanupLicenseUpdate();
            }
        }

        void OnLicenseUpdateFinished(object sender, EventArgs e)
        {
            Message = Resources.LicenseDownloadSuccess;

            // The service is reset whether or not the machine turns out to be valid.
            fLicenseService.Reset();
            if (fAssetManager.MachineValidForLicense)
            {
                fEventAggregator.Publish(new UpdateLicenseStatusEvent(this, UpdateLicenseState.Finished));
                // Cleanup is left to this method, because the updater must stay alive until the
                // user answers the download prompt.
                ShowDownloadPromptIfNeeded();
                fEventAggregator.Publish(new BookshelfVersionCheckEvent(false));
            }
            else
            {
                CleanupLicenseUpdate();
            }
            // On an invalid machine a dialog offers to update the license, and accepting calls
            // GetLicense again; the cleanup above has already cleared IsBusy.
            if (!fAssetManager.MachineValidForLicense)
            {
                var vm = IoC.Get<MessageViewModel>();
                vm.DisplayName = fBrand.BrandName;
                vm.Instruction = String.Format(Resources.LicenseNotRegistered, fBrand.BrandName);
                vm.AcceptText = Resources.UpdateLicense;
                vm.CancelText = Resources.Cancel;
                vm.Image = fImageRes.SystemIconsWarning;
                vm.ImageAltText = Resources.WarningIcon;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action<MessageViewModel>(param =>
                    {
                        var result = IoC.Get<IWindowManager>().ShowDialog(param);
                        if (result.HasValue && result.Value)
                        {
                            GetLicense();
                        }
                    }), vm);
            }
        }

        /// <summary>
        /// Returns at once while busy. The texts are set before the update starts, so the view
        /// shows the update title with an empty message.
        /// </summary>
        public void GetLicense()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            Title = Resources.UpdateBookListTitle;
            Message = String.Empty;
            CancelText = Resources.Cancel;
            // With a blank or whitespace-only machine code no update starts; an error dialog is
            // queued, and IsBusy is cleared only after the user closes it.
            if (string.IsNullOrWhiteSpace(fLicenseService.MachineCode))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        var vm = IoC.Get<MessageViewModel>();
                        vm.DisplayName = Resources.UpdateBookListTitle;
                        vm.Instruction = String.Format(Resources.UpdateBookListFailed, fBrand.BrandName);
                        vm.Description = Resources.ServiceError476;
                        vm.AcceptText = String.Empty;
                        vm.CancelText = Resources.OK;
                        vm.Image = fImageRes.SystemIconsWarning;
                        vm.ImageAltText = Resources.WarningIcon;
                        IoC.Get<IWindowManager>().ShowDialog(vm, null, null);
                        IsBusy = false;
                    }));
                return;
            }
            // Handlers are attached before Start so that no event raised by Start itself is
            // missed.
            fLicenseUpdate = new WLicenseUpdate(fLicenseService.Credentials);
            fLicenseUpdate.Started += OnLicenseUpdateStarted;
            fLicenseUpdate.Progress += OnLicenseUpdateProgress;
            fLicenseUpdate.Error += OnLicenseUpdateError;
            fLicenseUpdate.Finished += OnLicenseUpdateFinished;
            fLicenseUpdate.Canceled += OnLicenseUpdateCanceled;
            fLicenseUpdate.Start(WebAddress.Locations, WebAddress.MetadataBase);
        }

        void ShowDownloadPromptIfNeeded()
        {
            // One new asset uses the singular texts; three, for example, format the plural title
            // and message with 3. Zero skips the prompt and cleans up at once.
            var count = fLicenseUpdate.NewAssetCount;
            if (count > 0)
            {
                var vm = IoC.Get<MessageViewModel>();
                if (count == 1)
                {
                    vm.DisplayName = Resources.LicenseUpdateDownloadPromptTitle1;
                    vm.Instruction = Resources.LicenseUpdateDownloadPromptMessage1;
                }
                else
                {
                    vm.DisplayName = String.Format(Resources.LicenseUpdateDownloadPromptTitle2, count);
                    vm.Instruction = String.Format(Resources.LicenseUpdateDownloadPromptMessage2, count);
                }
                vm.AcceptText = Resources.Download;
                vm.CancelText = Resources.DownloadLater;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action<MessageViewModel>(param =>
                    {
                        try
                        {
                            var result = IoC.Get<IWindowManager>().ShowDialog(param);
                            if (result.HasValue && result.Value)
                            {
                                fLicenseUpdate.AddNewAssetsToDownloadQueue();
                            }
                        }
                        finally
                        {
                            // Cleanup waits in finally until the dialog closes, so
                            // AddNewAssetsToDownloadQueue still has the updater, and IsBusy stays
                            // true until then.
                            CleanupLicenseUpdate();
                        }
                    }), vm);
            }
            else
            {
                CleanupLicenseUpdate();
            }
        }

        /// <summary>
        /// Works with or without an updater; without one it only clears IsBusy.
        /// </summary>
        void CleanupLicenseUpdate()
        {
            if (fLicenseUpdate != null)
            {
                fLicenseUpdate.Started -= OnLicenseUpdateStarted;
                fLicenseUpdate.Progress -= OnLicenseUpdateProgress;
                fLicenseUpdate.Error -= OnLicenseUpdateError;
                fLicenseUpdate.Finished -= OnLicenseUpdateFinished;
                fLicenseUpdate.Canceled -= OnLicenseUpdateCanceled;
                fLicenseUpdate.Dispose();
                fLicenseUpdate = null;
            }
            IsBusy = false;
        }
    }
}
