/*
 * Handles SignOutEvent by removing the signed-in state in a fixed order. It first captures the
 * auth token and the user id, then closes open book windows and clears license and credential
 * state. Next it removes search, marker and scoring data, archives the user's collections,
 * requests device deletion and logs out. Finally it publishes SignOutCompleteEvent. Device
 * deletion finishes asynchronously, and OnDeactivationComplete only logs its result.
 */
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Views;
using Caliburn.Micro;
using System;
using System.Windows;

namespace Bookshelf.Shell.Monitors
{
    // Monitors the event aggregator for events that pertain to a user signing out of a bookshelf account.
    public class SignOutMonitor : IMonitor, IHandle<SignOutEvent>
    {
        // Private members
        private readonly ILogEx             fLog;
        private readonly IEventAggregator   fEventAggregator;
        private readonly WBookshelfServices fServices;

        public SignOutMonitor(ILogEx inLog, IEventAggregator inEventAggregator, WBookshelfServices services)
        {
            fLog = inLog;
            fEventAggregator = inEventAggregator;
            fServices = services;
            fEventAggregator.Subscribe (this);
        }

        #region IHandle<SignOut> Methods

        public void Handle(SignOutEvent message)
        {
            WAssetManager assetMgr = IoC.Get<WAssetManager>();
            LicenseService licenseService = IoC.Get<LicenseService>();
            // Read before the license and the token are cleared below, because DeleteDeviceAsync
            // still needs this token.
            string lToken = assetMgr.UserAuthToken;

            Guid lUserId = Guid.Empty;

            // The user id must come from the token before SetAccessToken clears it, so the archive
            // step targets the right user; the token must parse as a Guid.
            if (fServices.HasAccessToken())
            {
                lUserId = new Guid(fServices.GetAccessToken());
            }

            // Only BookView windows are closed. A failure while closing one is logged, and the
            // loop moves on to the next window.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is BookView)
                {
                    try
                    {
                        window.Close();
                    }
                    catch (Exception ex)
                    {
                        fLog.Error(string.Format("Could not close window on sign out: {0}.", ex.Message));
                    }
                }
            }

            assetMgr.ClearLicense();
            licenseService.ClearPassword();
            licenseService.Reset();
            fServices.SetAccessToken(string.Empty);

            WSearchTermsWorker.Exit();
            WSearchTermsWorker.DeleteDB();

            // Clear user marker database, after a sign out we don't need to support a
            // offline user syncing.
            IoC.Get<WMarkerDatabase>().DeleteMarkersDatabase();
            WEPUBBookScore.SignOut();
            WAnalyticsRecorder.SetEnabled(false);

            WCollectionsDatabase.ArchiveCollectionsDatabase(lUserId);

            // Subscribed before the call so that a quick completion is caught; the handler
            // unsubscribes itself.
            fServices.DeleteDeviceComplete += OnDeactivationComplete;
            fServices.DeleteDeviceAsync(licenseService.MachineCode, lToken);

            // Resets the terms-of-use acceptance so that it does not carry over to the next
            // account.
            IoC.Get<WViewerPrefs>().SetValue("accepted_tou", false);

            // Log out of the services
            fServices.Logout();

            // Published last, so SignInMonitor's pending SSO sign-in resumes only after all the
            // steps above have run.
            fEventAggregator.Publish(new SignOutCompleteEvent());
        }

        private void OnDeactivationComplete(string inErrorCode, string inErrorMessage)
        {
            fServices.DeleteDeviceComplete -= OnDeactivationComplete;

            // Success requires an error code of exactly "0" and an empty message; anything else is
            // logged as a failed deactivation.
            if (!inErrorCode.Equals("0") || !string.IsNullOrEmpty(inErrorMessage))
            {
                fLog.Light(string.Format("Machine deactivation failed. ErrorCode: {0}; ErrorMessage: {1}", inErrorCode, inErrorMessage));
                return;
            }

            fLog.Light(string.Format("Machine deactivation complete."));
        }

        #endregion

        #region IMonitor Methods

        /// <summary>
        /// Unsubscribing stops this monitor from handling any further SignOutEvent.
        /// </summary>
        public void Cleanup()
        {
            fEventAggregator.Unsubscribe (this);
        }

        #endregion
    }
}
