/*
 * Drives a sign-in dialog. SignInUser checks connectivity, then either validates a stored access
 * token or fetches a new one with the entered email and password; both calls complete through
 * service events. A successful token step publishes UserAccessTokenEvent and requests locations.
 * OnLocationsLoaded then either finishes sign-in or turns an empty license URL into an error
 * message and help link. Busy, error and help state live in private fields whose setters raise
 * change notifications for the bound view, while SignInSuccess records the outcome that
 * DoSignInComplete acts on.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
    /// <summary>
    /// Subscribes itself to the event aggregator at construction so that RegistrationEvent messages
    /// reach Handle; FreeResources removes that subscription.
    /// </summary>
    public class SignInViewModel : Screen, IHandle<RegistrationEvent>
    {
        public SignInViewModel(ILogEx log, IBrand brand, IEventAggregator eventAggregator,
               ImageResource imageResource, LicenseService licenseService,
               NetworkMonitor netMon, WViewerPrefs prefs, IResources res,
               WBookshelfServices services)
        {
            fLog = log;
            fBrand = brand;
            fEventAggregator = eventAggregator;
            fImageResource = imageResource;
            fLicenseService = licenseService;
            fNetMon = netMon;
            fPrefs = prefs;
            fRes = res;
            fServices = services;

            Image = fImageResource.AppIcon48;
            ImageAltText = fBrand.BrandName;
            fEventAggregator.Subscribe(this);
            // Reset reads the brand label and stored license email and password, so it must run
            // after fBrand and fLicenseService are assigned above.
            Reset();
        }

        public bool IsNotRegistered
        {
            // True when no license exists or the existing one is a demo license; ShowRegistration
            // returns the same value but raises no change notification of its own.
            get { return !fLicenseService.LicenseExists || fLicenseService.IsDemo; }
        }

        /// <summary>
        /// Tri-state outcome: null means no attempt has finished since Reset, true a completed
        /// sign-in, and false a cancel or failure.
        /// </summary>
        public bool? SignInSuccess { get; private set; }

        #region Bindable properties

        public ImageSource Image { get; set; }

        public string ImageAltText { get; set; }

        public string Title { get; set; }
        public string Label { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool RememberPassword { get; set; }

        public bool ShowCancel { get; set; }
        public bool ShowRegistration { get { return IsNotRegistered; } }

        #endregion


        #region Bindable read-only properties

        /// <summary>
        /// Editable only when Reset found no stored email and no request is running; the IsBusy
        /// setter re-announces this property because the getter also reads fIsBusy.
        /// </summary>
        public bool CanEditEmail
        {
            get { return fCanEditEmail && !fIsBusy; }
            private set
            {
                if (fCanEditEmail == value)
                {
                    return;
                }

                fCanEditEmail = value;
                NotifyOfPropertyChange(() => CanEditEmail);
            }
        }

        public bool IsBusy
        {
            get { return fIsBusy; }
            private set
            {
                if (fIsBusy == value)
                {
                    return;
                }

                // CanEditEmail and CanSignInUser are computed from fIsBusy, so both are
                // re-announced here; Caliburn.Micro treats CanSignInUser as the guard that enables
                // the SignInUser action.
                fIsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
                NotifyOfPropertyChange(() => CanEditEmail);
                NotifyOfPropertyChange(() => CanSignInUser);
            }
        }

        public bool HasError
        {
            get { return fHasError; }
            private set
            {
                if (fHasError == value)
                {
                    return;
                }

                fHasError = value;
                NotifyOfPropertyChange(() => HasError);
            }
        }
        public string ErrorMessage
        {
            get { return fErrorMessage; }
            private set
            {
                // Null and unchanged values are ignored, so assigning null never clears a shown
                // message, while assigning string.Empty does.
                if (null == value || value.Equals(fErrorMessage))
                {
                    return;
                }

                fErrorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
        public string HelpText
        {
            get { return fHelpText; }
            private set
            {
                if (null == value || value.Equals(fHelpText))
                {
                    return;
                }

                fHelpText = value;
                NotifyOfPropertyChange(() => HelpText);
            }
        }

        #endregion


        #region Commands

        /// <summary>
        /// Caliburn.Micro's Can-prefix guard for SignInUser, which keeps the action disabled while
        /// a request is in flight.
        /// </summary>
        public bool CanSignInUser { get { return !IsBusy; } }
        /// <summary>
        /// Only the trimmed copies are tested for emptiness; SaveCredentials and
        /// FetchAccessTokenAsync receive the untrimmed Email and Password. The validation branches
        /// return before RememberMe is stored, so that preference changes only when an async
        /// request was started.
        /// </summary>
        public void SignInUser()
        {
            string email = this.Email.Trim();
            string password = this.Password.Trim();
            string accessToken = fServices.GetAccessToken();

            ErrorMessage = string.Empty;
            HasError = false;

            // When offline it returns before IsBusy is set, leaving the form editable with the
            // error state already cleared.
            if (!fNetMon.IsOnline(true))
            {
                return;
            }
            IsBusy = true;

            // Attempt to call Validate Access Token, if validated proceed without calling Fetch.
            fLicenseService.SaveCredentials(Email, Password);

            // A stored token takes precedence: on this branch the entered fields are not checked,
            // and the result arrives in OnVerifyAccessTokenComplete.
            if (!string.IsNullOrEmpty(accessToken))
            {
                fServices.ValidateAccessTokenComplete += OnVerifyAccessTokenComplete;
                fServices.ValidateAccessTokenAsync(accessToken);
            }
            else if (email.Equals(string.Empty))
            {
                ErrorMessage = Resources.RegistrationValidationEmail;
                HasError = true;
                IsBusy = false;
                return;
            }
            else if (password.Equals(string.Empty))
            {
                ErrorMessage = Resources.RegistrationValidationPassword;
                HasError = true;
                IsBusy = false;
                return;
            }
            else
            {
                // The handler is attached just before the call and detached first thing in
                // OnFetchTokenComplete, so each fetch result is handled once.
                fServices.FetchAccessTokenComplete += OnFetchTokenComplete;
                fServices.FetchAccessTokenAsync(Email, Password);
            }
            // Reached only after one of the two async requests has started; with RememberPassword
            // off the stored password is cleared.
            fPrefs.RememberMe = RememberPassword;
            if (!RememberPassword)
            {
                fLicenseService.ClearPassword();
            }
        }



        #endregion


        /// <summary>
        /// Success needs all three conditions: a non-empty token, an error code of exactly "0" and
        /// no error message. Any other result shows a modal warning built by fRes.GetServiceError
        /// and ends with SignInCancel. SignInSuccess becomes true before locations are fetched, so
        /// it is already true while OnLocationsLoaded is pending.
        /// </summary>
        private void OnFetchTokenComplete(string inAccessToken, string inErrorCode, string inErrorMessage)
        {
            fServices.FetchAccessTokenComplete -= OnFetchTokenComplete;

            if (!string.IsNullOrEmpty(inAccessToken) && inErrorCode == "0" && string.IsNullOrEmpty(inErrorMessage))
            {
                fLicenseService.SaveCredentials(Email, Password);

                fEventAggregator.Publish(new UserAccessTokenEvent());

                SignInSuccess = true;
                fServices.FetchLocationsComplete += OnLocationsLoaded;
                fServices.FetchLocationsAsync();
            }
            else
            {
                MessageViewModel displayMessage = IoC.Get<MessageViewModel>();

                displayMessage.DisplayName = Resources.SignInErrorTitle;
                displayMessage.Description = fRes.GetServiceError(inErrorCode, inErrorMessage);
                displayMessage.Instruction = string.Empty;
                displayMessage.AcceptText = Resources.OK;
                displayMessage.CancelText = string.Empty;
                displayMessage.Image = fImageResource.WarningImage;
                displayMessage.ImageAltText = Resources.WarningIcon;

                // ShowDialog is modal, so SignInCancel runs only after the user closes the
                // warning.
                IoC.Get<IWindowManager>().ShowDialog(displayMessage);

                SignInCancel();
            }
        }


        /// <summary>
        /// Mirrors OnFetchTokenComplete for the validation path: success needs inIsValidated, code
        /// "0" and an empty message, and then continues to the locations fetch.
        /// </summary>
        private void OnVerifyAccessTokenComplete(bool inIsValidated, string inErrorCode, string inErrorMessage)
        {
            if (inIsValidated && inErrorCode == "0" && string.IsNullOrEmpty(inErrorMessage))
            {
                fLicenseService.SaveCredentials(Email, Password);

                fEventAggregator.Publish(new UserAccessTokenEvent());

                SignInSuccess = true;
                fServices.FetchLocationsComplete += OnLocationsLoaded;
                fServices.FetchLocationsAsync();
            }
            else
            {
                MessageViewModel displayMessage = IoC.Get<MessageViewModel>();

                displayMessage.DisplayName = Resources.SignInErrorTitle;
                displayMessage.Description = fRes.GetServiceError(inErrorCode, inErrorMessage);
                displayMessage.Instruction = string.Empty;
                displayMessage.AcceptText = Resources.OK;
                displayMessage.CancelText = string.Empty;
                displayMessage.Image = fImageResource.WarningImage;
                displayMessage.ImageAltText = Resources.WarningIcon;

                IoC.Get<IWindowManager>().ShowDialog(displayMessage);

                SignInCancel();
            }
        }


        #region Commands

        /// <summary>
        /// Clears busy and marks the attempt failed. With SignInSuccess false, the base
        /// DoSignInComplete publishes nothing.
        /// </summary>
        public void SignInCancel()
        {
            IsBusy = false;
            SignInSuccess = false;
            DoSignInComplete();
        }


        public ICommand HelpLinkCommand
        {
            get
            {
                // Created on first read and cached so that every binding shares one instance; the
                // command parameter is ignored.
                return fHelpLinkCommand ?? (fHelpLinkCommand = new RelayCommand((param) => HelpLink()));
            }
        }
        /// <summary>
        /// Chooses the help target from the last error code. 471 publishes a web view of the
        /// activation help page, 466 opens the forgot-password view, and any other value, including
        /// -1 from an unparsable code, opens support. After Reset the code is 466.
        /// </summary>
        public void HelpLink()
        {
            if (fErrCode == 471)
            {
                ShowWebViewEvent viewEvent = new ShowWebViewEvent(WebAddress.ActivationHelp);
                viewEvent.SupportBackButton = true;
                viewEvent.RequiresRedirect = true;
                viewEvent.ContentType = "text/html";

                fEventAggregator.Publish(viewEvent);
            }
            else if (fErrCode == 466)
            {
                fEventAggregator.Publish(new ShowViewEvent(ViewKind.ForgotPassword));
            }
            else
            {
                fEventAggregator.Publish(new ShowViewEvent(ViewKind.Support));
            }
        }


        public ICommand RegisterCommand
        {
            get
            {
                return fRegisterCommand ?? (fRegisterCommand = new RelayCommand((param) => RegisterUser()));
            }
        }
        /// <summary>
        /// Publishes the registration link and records the EULA-done preference before calling
        /// DoSignInComplete, whose base version does sign-in work only when SignInSuccess is true.
        /// </summary>
        public void RegisterUser()
        {
            ActivateLinkEvent activationEvent = new ActivateLinkEvent(WebAddress.Registration);
            fEventAggregator.Publish(activationEvent);
            fPrefs.SetValue("startup.eula_done", true);
            DoSignInComplete(); // call it here to close the login dialog
        }

        #endregion


        /// <summary>
        /// Restores the form from stored state. fHasError and fErrorMessage are written through
        /// their fields, so no change notification is raised for them. fErrCode 466 makes the help
        /// link open the forgot-password view, matching the ForgotPassword help text.
        /// </summary>
        public void Reset()
        {
            fErrCode = 466;
            fHasError = false;
            fErrorMessage = string.Empty;
            Label = fBrand.SignInLabel;

            RememberPassword = true;
            Email = fLicenseService.Email;
            Password = fLicenseService.Password;
            ShowCancel = true;
            HelpText = Resources.ForgotPassword;
            // Email can be typed only when no stored email exists; a stored email stays fixed.
            CanEditEmail = string.IsNullOrEmpty(Email);
            SignInSuccess = null;
        }

        /// <summary>
        /// Wraps each expression-based notification this view model raises, so an exception from a
        /// change handler is logged instead of reaching the setter's caller.
        /// </summary>
        public override void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            try
            {
                base.NotifyOfPropertyChange(property);
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }


        /// <summary>
        /// Runs the post-sign-in steps only when SignInSuccess is exactly true. SignInMonitor is
        /// initialized for the user before SignInCompleteEvent and the wrapped license-update event
        /// are published.
        /// </summary>
        protected virtual void DoSignInComplete()
        {
            if (SignInSuccess == true)
            {
                IoC.Get<SignInMonitor>().InitForUser();

                fEventAggregator.Publish(new SignInCompleteEvent());

                fEventAggregator.Publish(new PickListCheckEvent(new UpdateLicenseEvent(true)));

            }
        }

        /// <summary>
        /// Final step after a token is accepted. An empty LicenseUrl counts as failure: busy
        /// clears, the error text and parsed code set the help text, and credentials are saved
        /// unless the code is 466. For example, "466" keeps the forgot-password text and skips
        /// saving, "12" switches to the generic help text and saves, and "x" yields code -1. An
        /// empty code leaves fErrCode as it was, which is 466 after Reset.
        /// </summary>
        private void OnLocationsLoaded(WebLocations inLocations, string inErrorCode, string inErrorMessage)
        {
            try
            {
                // Detached before anything else, so a throw further down still leaves the handler
                // removed.
                fServices.FetchLocationsComplete -= OnLocationsLoaded;

                // if the license URL is empty, we stop execution and display an error string or help linke
                if (inLocations.LicenseUrl.Equals(string.Empty))
                {
                    HasError = true;
                    IsBusy = false;

                    if (inErrorMessage != null)
                    {
                        ErrorMessage = inErrorMessage;
                    }

                    if (!string.IsNullOrEmpty(inErrorCode))
                    {
                        // we need to parse the error code for text that isn't a number this is the reason for the try parse
                        if (int.TryParse(inErrorCode, out fErrCode))
                        {
                            HelpText = fErrCode == 466 ? Resources.ForgotPassword : Resources.ErrorHelpText;
                        }
                        else
                        {
                            HelpText = Resources.ErrorHelpText;
                            fErrCode = -1;
                        }
                    }
                    //if you have invalid email address or pass word, we don't want to keep in in the keychain
                    if (fErrCode != 466)
                    {
                        fLicenseService.SaveCredentials(Email.Trim(), Password.Trim());
                    }
                }
                else
                {
                    fLicenseService.SaveCredentials(Email.Trim(), Password.Trim());
                    SignInSuccess = true;
                    IsBusy = false;

                    DoSignInComplete();
                }
            }
            catch (Exception)
            {
                // Any exception lands here, including one from a null inLocations. The message
                // comes from inLocations.Error when present, otherwise from the generic locations
                // error.
                if (inLocations != null && inLocations.Error != null)
                {
                    ErrorMessage = inLocations.Error.Message;
                }
                else
                {
                    ErrorMessage = Resources.GetLocationsError;
                }
            }
        }


        #region IHandle<T> Interface

        /// <summary>
        /// A registration that did not complete cancels the sign-in attempt.
        /// </summary>
        public void Handle(RegistrationEvent message)
        {
            if (!message.IsDone)
            {
                SignInCancel();
            }
        }
        /// <summary>
        /// Cancels first and then unsubscribes, so no further RegistrationEvent is delivered to
        /// this instance.
        /// </summary>
        public void FreeResources()
        { 
            SignInCancel();
            fEventAggregator.Unsubscribe(this);
        }

        #endregion


        #region Dependencies

        private readonly ILogEx fLog;
        private readonly IBrand fBrand;
        private readonly IEventAggregator fEventAggregator;
        private readonly ImageResource fImageResource;
        private readonly LicenseService fLicenseService;
        private readonly NetworkMonitor fNetMon;
        private readonly WViewerPrefs fPrefs;
        private readonly IResources fRes;
        private readonly WBookshelfServices fServices;

        #endregion


        #region Locals

        private int fErrCode;   // Last fetch error's code
        private bool fCanEditEmail;
        private bool fIsBusy;
        private bool fHasError;
        private string fErrorMessage;
        private string fHelpText;

        #endregion


        #region Commands

        private RelayCommand fHelpLinkCommand;
        private ICommand fRegisterCommand;

        #endregion
    }
}
