/*
 * Drives sign-in from three sources. Explicit requests run the sign-in view model silently or as a
 * dialog. SSO messages may need a token refresh, a sign-out or a new sign-in. License updates
 * decide when per-user initialization may run. Two flags link the steps: fPendingSSOLogin blocks
 * ordinary sign-in while an SSO message waits, and fPendingLicenseUpdate delays InitForUser and
 * SignInCompleteEvent until the update reports Finished. When an SSO token belongs to another
 * account, the user is asked to sign out, and the resulting SignOutCompleteEvent resumes
 * SignInUser with the stored message.
 */
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Bookshelf.Shell.Monitors
{
    // Monitors the event aggregator for events that pertain to a user signing into a bookshelf account.
    public class SignInMonitor : IMonitor,
        IHandle<SignInRequestEvent>, IHandle<SignOutCompleteEvent>, IHandle<RequestSSOEvent>, IHandle<UpdateLicenseStatusEvent>
    {
        // Private members
        private readonly IEventAggregator   fEventAggregator;

        /// <summary>
        /// Non-null while a sign-in attempt or its dialog is in progress.
        /// Handle(SignInRequestEvent) uses it as the in-progress marker.
        /// </summary>
        private SignInDialogViewModel       fSignInViewModel;
        private readonly WBookshelfServices fServices;
        private readonly LicenseService     fLicenseService;
        /// <summary>
        /// Copied from the request. It decides whether a failed silent sign-in falls back to the
        /// dialog.
        /// </summary>
        private bool                        fAllowDialog;
        /// <summary>
        /// Set when a license update must finish before user initialization. Cleared on Finished,
        /// Dismissed or Error.
        /// </summary>
        private bool                        fPendingLicenseUpdate;
        /// <summary>
        /// Set together with fPendingSSO when an SSO request arrives, and cleared only by
        /// FinishSSO. While it is set, ordinary sign-in requests are ignored and a sign-out
        /// continues the SSO sign-in.
        /// </summary>
        private bool                        fPendingSSOLogin;
        private SSOMessage                  fPendingSSO;

        public SignInMonitor(IEventAggregator eventAggregator, WBookshelfServices services, LicenseService licenseService)
        {
            fServices = services;
            fLicenseService = licenseService;
            fEventAggregator = eventAggregator;
            fEventAggregator.Subscribe(this);
            fAllowDialog = false;
            fPendingLicenseUpdate = false;
            fPendingSSOLogin = false;
            fPendingSSO = null;
        }

        #region IMonitor Methods

        /// <summary>
        /// Cancels only an attempt that is still running; the subscription is kept.
        /// </summary>
        public void Cleanup()
        {
            if (fSignInViewModel != null && fSignInViewModel.IsBusy)
                fSignInViewModel.SignInCancel();
        }

        #endregion /// IMonitor Methods

        #region IHandle<RequestSSOEvent> Methods

        public void Handle(RequestSSOEvent message)
        {
            // The message is stored before processing so that a later SignOutCompleteEvent can
            // resume with it.
            fPendingSSOLogin = true;
            fPendingSSO = message.Message;
            ProcessSSORequest(message.Message);
        }

        #endregion

        #region IHandle<UpdateLicenseStatusEvent> Methods

        /// <summary>
        /// Ignores license updates this monitor did not ask for. On Finished, InitForUser runs
        /// before the flag is cleared, so any pending flag it sets for an unregistered machine is
        /// overwritten. Dismissed and Error clear the flag without announcing completion.
        /// </summary>
        public void Handle(UpdateLicenseStatusEvent message)
        {
            if (!fPendingLicenseUpdate)
                return;

            if (message.State == UpdateLicenseState.Finished)
            {
                InitForUser();

                fPendingLicenseUpdate = false;
                fEventAggregator.Publish(new SignInCompleteEvent());
            }
            else if (message.State == UpdateLicenseState.Dismissed ||
                     message.State == UpdateLicenseState.Error)
            {
                fPendingLicenseUpdate = false;
            }
        }

        #endregion /// IHandle<UpdateLicenseStatusEvent> Methods

        #region IHandle<SignOutCompleteEvent> Methods

        /// <summary>
        /// async void. Resets the sign-in view model, then continues an SSO login that was pending
        /// across the sign-out, using the stored message.
        /// </summary>
        public async void Handle(SignOutCompleteEvent message)
        {
            if (fSignInViewModel != null)
            {
                fSignInViewModel.Reset();
            }
            if (fPendingSSOLogin)
            {
                await SignInUser(fPendingSSO);
            }
        }

        #endregion

        #region IHandle<SignInRequestEvent> Methods

        /// <summary>
        /// Ignored while an SSO login is pending or another attempt holds the view model. There are
        /// three outcomes: a silent sign-in when the view model reports it can sign in, a dialog
        /// when the request allows one, or an immediate SignInCompleteEvent without signing in.
        /// </summary>
        public void Handle(SignInRequestEvent msg)
        {
            if (fPendingSSOLogin)
            {
                return;
            }

            if (fSignInViewModel != null)
            {
                // We're already attempting to sign in
                return;
            }

            fSignInViewModel = IoC.Get<SignInDialogViewModel>();
            if (fSignInViewModel.CanSignInUser)
            {
                fAllowDialog = msg.AllowDialog;
                fSignInViewModel.SignInComplete += OnSignInComplete;
                fSignInViewModel.SignInUser();
            }
            else if (msg.AllowDialog)
            {
                // The dialog path publishes SignInCompleteEvent after the dialog closes, whatever
                // the dialog's result, and does not call InitForUser.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    IoC.Get<IWindowManager>().ShowDialog(fSignInViewModel);
                    fEventAggregator.Publish(new SignInCompleteEvent());
                    fSignInViewModel = null;
                }));
            }
            else
            {
                fEventAggregator.Publish(new SignInCompleteEvent());
                fSignInViewModel = null;
            }
        }

        #endregion

        #region Event Handlers

        private void OnSignInComplete(object sender, EventArgs e)
        {
            // Make sure we cleanup from sign in and clear our reference.
            bool success = fSignInViewModel.SignInSuccess == true;
            fSignInViewModel.SignInComplete -= OnSignInComplete;
            fSignInViewModel = null;

            // If the sign in was successful, or we aren't supposed to try again if it fails
            if (success || !fAllowDialog)
            {
                // A silent failure with no dialog allowed still initializes user data and
                // announces completion.
                InitForUser();
                fEventAggregator.Publish(new SignInCompleteEvent());
            }
            else // We want to display the dialog and give user another chance
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // The retry uses a new view model from the container, because the field was
                    // cleared above.
                    fSignInViewModel = IoC.Get<SignInDialogViewModel>();
                    IoC.Get<IWindowManager>().ShowDialog(fSignInViewModel);
                    fEventAggregator.Publish(new SignInCompleteEvent());
                    fSignInViewModel = null;
                }));
            }
        }
        #endregion

        #region SSO Helpers

        /// <summary>
        /// Does nothing when the message carries no access token. With stored license credentials,
        /// it makes sure a usable token exists and fetches a new one if the token is missing or
        /// fails validation. Without them, it validates the existing service token. With neither,
        /// it signs in with the message's token. isValidUser changes only in the second branch.
        /// </summary>
        async void ProcessSSORequest(SSOMessage message)
        {
            bool isValidUser = true;
            string token = string.Empty;

            if (message.HasAccessToken)
            {
                if(fLicenseService.SignedIn)
                {
                    if(!fServices.HasAccessToken())
                    {
                        token = await GetAccessToken(fLicenseService.Email, fLicenseService.Password);
                    }
                    else if(!fServices.AccessTokenValidated())
                    {
                        if (!await AuthenticateUser(fServices.GetAccessToken()))
                        {
                            token = await GetAccessToken(fLicenseService.Email, fLicenseService.Password);
                        }
                        else
                        {
                            token = fServices.GetAccessToken();
                        }
                    }
                    else
                    {
                        token = fServices.GetAccessToken();
                    }

                    // In this branch success depends only on a non-empty token: an empty result
                    // from the fetch leads to HandleNoValidUser.
                    if(isValidUser && !string.IsNullOrEmpty(token))
                    {
                        HandleSignedInUser(message);
                    }
                    else
                    {
                        HandleNoValidUser(message);
                    }
                }
                else if(fServices.HasAccessToken())
                {
                    if(!fServices.AccessTokenValidated())
                    {
                        isValidUser = await AuthenticateUser(fServices.GetAccessToken());
                    }

                    if(isValidUser)
                    {
                        HandleSignedInUser(message);
                    }
                    else
                    {
                        HandleNoValidUser(message);
                    }
                }
                else
                {
                    HandleNoValidUser(message);
                }
            }
        }

        /// <summary>
        /// If the current token matches the message, SSO finishes at once. Otherwise a warning asks
        /// the user to sign out, and OK publishes SignOutEvent, whose completion later resumes the
        /// pending SSO sign-in. Cancel leaves fPendingSSOLogin set.
        /// </summary>
        void HandleSignedInUser(SSOMessage message)
        {
            if (fServices.GetAccessToken() == message.AccessToken)
            {
                FinishSSO();
            }
            else
            {
                var vm = IoC.Get<MessageViewModel>();
                if(vm != null)
                {
                    vm.DisplayName = Properties.Resources.SignOutHeader;
                    vm.Description = Properties.Resources.SignOutWarning;
                    vm.AcceptText = Properties.Resources.OK;
                    vm.CancelText = Properties.Resources.Cancel;
                    vm.Image = IoC.Get<ImageResource>().WarningImage;
                    vm.ImageAltText = Properties.Resources.WarningIcon;
                    // ShowDialog returns bool?, so only an explicit true counts as acceptance.
                    var dialogResult = IoC.Get<IWindowManager>().ShowDialog(vm);
                    if(dialogResult == true)
                    {
                        fEventAggregator.Publish(new SignOutEvent());
                    }
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: the caller continues without waiting for SignInUser to finish.
        /// </summary>
        async void HandleNoValidUser(SSOMessage message)
        {
            await SignInUser(message);
        }

        /// <summary>
        /// Validates the message's token. On failure nothing happens and the pending SSO state
        /// remains. On success it fetches locations if none are stored and announces the change,
        /// which also triggers the crash report check. It then saves the user's email with an empty
        /// password and requests a license update before finishing.
        /// </summary>
        async Task SignInUser(SSOMessage message)
        {
            if (await AuthenticateUser(message.AccessToken))
            {
                if(!fServices.HasLocations())
                {
                    await GetLocations();
                    fEventAggregator.Publish(new LocationsChangedEvent());
                }

                var info = await GetUserInfo(message.Guid);
                fLicenseService.SaveCredentials(info.Email, string.Empty);
                // Set before FinishSSO so that FinishSSO skips InitForUser. Completion is
                // announced later from Handle(UpdateLicenseStatusEvent).
                fPendingLicenseUpdate = true;
                fEventAggregator.Publish(new PickListCheckEvent(new UpdateLicenseEvent(true)));
                FinishSSO();
            }
        }

        /// <summary>
        /// Clears the SSO state, and announces completion immediately unless a license update is
        /// pending.
        /// </summary>
        private void FinishSSO()
        {
            fPendingSSOLogin = false;
            fPendingSSO = null;
            if (!fPendingLicenseUpdate)
            {
                InitForUser();
                fEventAggregator.Publish(new SignInCompleteEvent());
            }
        }

        /// <summary>
        /// On an unregistered machine nothing is initialized and a license update is marked
        /// pending. Otherwise the collections database is restored for the user id parsed from the
        /// access token, or Guid.Empty when there is none, and then sharing tasks and search terms
        /// are started. The token must be in Guid format, or the Guid constructor throws
        /// FormatException.
        /// </summary>
        internal void InitForUser()
        {
            if(!fLicenseService.MachineRegistered)
            {
                // no license, don't init anything yet
                fPendingLicenseUpdate = true;
            }
            else
            {
                Guid userId = Guid.Empty;

                if (fServices.HasAccessToken())
                {
                    userId = new Guid(fServices.GetAccessToken());
                }

                WCollectionsDatabase.RestoreCollectionsDatabase(userId);
                fEventAggregator.Publish(new CollectionsChangedEvent());

                IoC.Get<WMarkerDatabase>().InitSharingTasks();

                WSearchTermsWorker.Init();
            }

        }

        #region CompletionTask Helpers

        // Wraps WBookshelfServices::FetchAccessTokenComplete with a task.
        private Task<string> GetAccessToken(string inEmail, string inPassword)
        {
            var tcs = new TaskCompletionSource<string>();
            fServices.FetchAccessTokenComplete += (string accessToken, string inErrorCode, string inErrorMessage) =>
            {
                // TrySetResult is used instead of SetResult, so a second completion does not throw
                // on a task that has already finished. Error code and message are dropped, and the
                // caller checks the token for emptiness.
                tcs.TrySetResult(accessToken);
            };

            fServices.FetchAccessTokenAsync(inEmail, inPassword);

            return tcs.Task;
        }

        /// <summary>
        /// Wraps ValidateAccessTokenComplete with a task in the same way. Only the validity flag is
        /// kept.
        /// </summary>
        private Task<bool> AuthenticateUser(string inAccessToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            fServices.ValidateAccessTokenComplete += (bool isTokenValid, string inErrorCode, string inErrorMessage) =>
            {
                tcs.TrySetResult(isTokenValid);
            };

            fServices.ValidateAccessTokenAsync(inAccessToken);

            return tcs.Task;
        }

        // Wraps WBookshelfServices::UsersComplete with a task.
        private Task<UserInfo> GetUserInfo(string inGuid)
        {
            var tcs = new TaskCompletionSource<UserInfo>();
            fServices.UsersComplete += (UserInfo info, string inErrorCode, string inErrorMessage) =>
            {
                // A failed lookup completes with whatever UserInfo the service passes; SignInUser
                // reads its Email directly.
                tcs.TrySetResult(info);
            };
            fServices.UsersAsync(inGuid);

            return tcs.Task;
        }

        // Wraps WBookshelfServices::LocationsComplete with a task.
        private Task<WebLocations> GetLocations()
        {
            var tcs = new TaskCompletionSource<WebLocations>();
            fServices.FetchLocationsComplete += (WebLocations inLocations, string inErrorCode, string inErrorMessage) =>
            {
                // The fetched locations are returned, but SignInUser only awaits completion and
                // ignores the value.
                tcs.TrySetResult(inLocations);
            };
            fServices.FetchLocationsAsync();

            return tcs.Task;
        }

        #endregion /// CompletionTask Helpers

        #endregion /// SSO Helpers

    }
}
