/*
 * Handles the redeem-code action, which can only run once the user is licensed. When the user is
 * online and signed in, or holds an access token that has been validated, Execute publishes
 * RedeemCodeEvent. Otherwise it sets fPendingSignIn and publishes a sign-in request, and Handle
 * publishes the event later if the next sign-in completes successfully.
 */
using System;
using System.Windows.Input;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Caliburn.Micro;

namespace Bookshelf.Shell.Commands {
    public class RedeemCodeCommand : ICommand, IHandle<SignInCompleteEvent> {
        private readonly IEventAggregator fEventAggregator;
        private readonly LicenseService fLicenseService;
        private readonly NetworkMonitor fNetMon;
        private readonly WBookshelfServices fServices;
        /// <summary>
        /// Set only while a sign-in started by Execute is outstanding, so SignInCompleteEvent
        /// messages from sign-ins this command did not ask for are ignored.
        /// </summary>
        private bool fPendingSignIn;

        public RedeemCodeCommand(IEventAggregator eventAggregator, LicenseService licenseService, NetworkMonitor networkMonitor, WBookshelfServices services) {
            fEventAggregator = eventAggregator;
            fLicenseService = licenseService;
            fNetMon = networkMonitor;
            fServices = services;
            fPendingSignIn = false;
            fEventAggregator.Subscribe(this);
        }

        public bool CanExecute(object parameter) {
            return fLicenseService.Licensed;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; } 
        }

        public void Execute(object parameter) {
            // When offline, Execute does nothing: no sign-in request is made and no pending state
            // is set.
            if (fNetMon.IsOnline(true)) {
                if (fLicenseService.SignedIn || (fServices.HasAccessToken() && fServices.AccessTokenValidated())) {                   
                    DoActivateContent();
                } else {
                    fPendingSignIn = true;
                    fEventAggregator.Publish(new SignInRequestEvent(true));
                }
            }
        }

        private void DoActivateContent() {
            fEventAggregator.Publish(new RedeemCodeEvent());
        }

        public void Handle(SignInCompleteEvent message) {
            if (!fPendingSignIn) {
                return;
            }
            // The flag is cleared whether or not the sign-in succeeded, so a failed sign-in drops
            // the redeem request and the user has to run the command again.
            fPendingSignIn = false;
            if (fLicenseService.SignedIn) {
                DoActivateContent();
            }
        }
    }
}
