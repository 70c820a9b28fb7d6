/*
 * Runs license updates in response to UpdateLicenseEvent messages through a lazily created
 * UpdateLicenseViewModel, and refuses while an update is busy or the machine is offline. If the
 * user is neither signed in nor holding a validated access token, it publishes a sign-in request
 * and records that a sign-in is pending. The next SignInCompleteEvent then resumes the update if
 * sign-in succeeded. Sign-out and Cleanup cancel a running update.
 */
using System;
using System.Security;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
    public class UpdateLicenseMonitor : IMonitor, IHandle<UpdateLicenseEvent>, IHandle<SignInCompleteEvent>,
        IHandle<SignOutEvent>
    {
        private readonly IEventAggregator fEventAggregator;         
        private readonly WBookshelfServices fServices;
        private readonly LicenseService fLicenseService;
        private readonly NetworkMonitor fNetMon;

        //State variables:
        private bool fPendingSignIn;
        /// <summary>
        /// fState is GetLicense only while UpdateLicenseViewModel.GetLicense runs, and it is back
        /// to CheckLogin when that call returns.
        /// </summary>
        private Stage fState;

        private UpdateLicenseViewModel fUpdateLicenseViewModel;

        public UpdateLicenseMonitor(IEventAggregator eventAggregator, LicenseService licenseService, NetworkMonitor networkMonitor, 
            WBookshelfServices services)
        {
            fEventAggregator = eventAggregator;
            fLicenseService = licenseService;
            fNetMon = networkMonitor;
            fServices = services;

            fEventAggregator.Subscribe(this);

            fState = Stage.CheckLogin;
            fPendingSignIn = false;
        }

        public void Cleanup()
        {
            // Reads the field rather than the property so Cleanup never creates a view model just
            // to check it.
            if (fUpdateLicenseViewModel != null && fUpdateLicenseViewModel.IsBusy)
            {
                fUpdateLicenseViewModel.Cancel();
            }
        }

        public void Handle(SignOutEvent message)
        {
            //Cancelling update license view model will stop message boxes from appearing.
            if (UpdateLicenseViewModel != null)
            {
                UpdateLicenseViewModel.Cancel();
            }
        }

        public void Handle(UpdateLicenseEvent message)
        {
            //Check to see if an update is underway:
            if (UpdateLicenseViewModel.IsBusy)
            {
                return;
            }

            //If the client is offline - Don't allow update requests:
            if (!fNetMon.IsOnline(true))
            {
                return;
            }

            // The request's import flag is stored before any sign-in wait, so a later resume from
            // SignInCompleteEvent uses this value.
            UpdateLicenseViewModel.NeedFullMetadataImport = message.FullMetadataImport;

            if (fState == Stage.CheckLogin)
            {
                if (fLicenseService.SignedIn)
                {
                    GetLicense();
                    return;
                }

                // A validated access token counts as signed in for this purpose.
                if (fServices.HasAccessToken() && fServices.AccessTokenValidated())
                {
                    GetLicense();
                    return;
                }

                //Wait for SignInCompleteEvent to move to stage 2
                fPendingSignIn = true;
                // The update continues only when SignInCompleteEvent arrives while fPendingSignIn
                // is set.
                fEventAggregator.Publish(new SignInRequestEvent(true));
                return;
            }

            GetLicense();
        }

        private UpdateLicenseViewModel UpdateLicenseViewModel
        {
            get
            {
                if (fUpdateLicenseViewModel == null)
                {
                    fUpdateLicenseViewModel = IoC.Get<UpdateLicenseViewModel>();
                    // A new view model defaults to a full metadata import until a request sets the
                    // flag.
                    fUpdateLicenseViewModel.NeedFullMetadataImport = true;
                }
                return fUpdateLicenseViewModel;
            }
        }

        public void Handle(SignInCompleteEvent message)
        {
            if (!fPendingSignIn)
            {
                return;
            }

            // The flag is cleared before the check, so a failed sign-in drops the request instead
            // of resuming on a later sign-in.
            fPendingSignIn = false;
            if (fLicenseService.SignedIn || ( fServices.HasAccessToken() && fServices.AccessTokenValidated() ))
            {
                GetLicense();
            }
        }

        private void GetLicense()
        {
            // Guards against starting a second update. The update handler checks this too, but the
            // sign-in resume path reaches here directly.
            if (UpdateLicenseViewModel.IsBusy)
            {
                return;
            }

            fState = Stage.GetLicense;

            UpdateLicenseViewModel.GetLicense();

            fState = Stage.CheckLogin;
        }

        private enum Stage
        {
            CheckLogin,
            GetLicense
        }
    }
}
