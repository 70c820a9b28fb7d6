/*
 * Backs a form for redeeming a content code through the account services. Submit checks the code
 * and the network, marks the form busy and starts an asynchronous redeem call.
 * OnRedeemCodeComplete receives the result and either shows an error, or clears the form, raises
 * Done and publishes a license check event. Done is also raised on cancel.
 */
using System;
using System.Windows.Controls;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Monitors;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class RedeemCodeViewModel : PropertyChangedBase
    {
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly WAssetDownload fAssetDownload;
        private readonly NetworkMonitor fNet;
        private readonly IResources fRes;
        private readonly WBookshelfServices fServices;

        private String fRedemptionCode;
        private bool fIsBusy;
        private String fErrorMessage;

        public event EventHandler Done;

        public RedeemCodeViewModel(ILogEx log, IEventAggregator eventAggregator, NetworkMonitor net, WAssetDownload assetDownload, IResources res, WBookshelfServices services)
        {
            fLog = log;
            fEventAggregator = eventAggregator;
            fNet = net;
            fAssetDownload = assetDownload;
            fRes = res;
            fServices = services;
        }

        /// <summary>
        /// The getter returns trimmed text, but the setter stores and compares the raw input. Null
        /// is ignored, so it never clears the code.
        /// </summary>
        public String RedemptionCode
        {
            get { return (fRedemptionCode != null) ? fRedemptionCode.Trim() : String.Empty; }
            set
            {
                if (value == null || value.Equals(fRedemptionCode)) return;

                fRedemptionCode = value;
                NotifyOfPropertyChange(() => RedemptionCode);
            }
        }

        public bool IsBusy
        {
            get { return fIsBusy; }
            private set
            {
                if (value == fIsBusy) return;
                fIsBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool HasError
        {
            get { return !(ErrorMessage.Equals(String.Empty)); }
        }

        public String ErrorMessage
        {
            get { return fErrorMessage ?? String.Empty; }
            // Null is ignored; String.Empty clears the error and sets HasError to false.
            set
            {
                if (value == null || value.Equals(fErrorMessage)) return;

                fErrorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
                NotifyOfPropertyChange(() => HasError);
            }
        }

        #region Actions

        public void RedeemCancel()
        {
            if(Done != null) Done(this, EventArgs.Empty);
        }

        /// <summary>
        /// Enabled only when services exist, hold a validated access token and have locations.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                return fServices != null && fServices.HasAccessToken() && fServices.AccessTokenValidated() && fServices.HasLocations();
            }
        }

        /// <summary>
        /// An empty or whitespace-only code fails with a validation message before any network use.
        /// When IsOnline(true) is false, it returns with IsBusy still false.
        /// </summary>
        public void Submit()
        {
            if(String.IsNullOrWhiteSpace(RedemptionCode))
            {
                ErrorMessage = Properties.Resources.ValidationRedemptionCode;
                return;
            }

            if (!fNet.IsOnline(true)) return;

            IsBusy = true;
            fLog.Light("Activate new content:\n\n");
            // Subscribes before starting the call so a fast completion is not missed; the handler
            // unsubscribes itself.
            fServices.RedeemCodeComplete += OnRedeemCodeComplete;
            fServices.RedeemCodeAsync(RedemptionCode);
        }

        private void OnRedeemCodeComplete(string inErrorCode, string inErrorMessage)
        {
            fServices.RedeemCodeComplete -= OnRedeemCodeComplete;
            IsBusy = false;

            // Success needs error code "0" and an empty message; either condition failing counts
            // as an error. Example: code "0" with a message still shows "0: message".
            if (inErrorCode != "0" || !String.IsNullOrEmpty(inErrorMessage))
            {
                ErrorMessage = String.Format("{0}: {1}", inErrorCode, inErrorMessage);
                return;
            }

            // Clears the code and the error before raising Done, then publishes a pick list check
            // that wraps a license update event with false.
            Reset();

            if(Done != null) Done(this, EventArgs.Empty);

            fEventAggregator.Publish(new PickListCheckEvent(new UpdateLicenseEvent(false)));
       }

        private void Reset()
        {
            RedemptionCode = String.Empty;
            ErrorMessage = String.Empty;
        }
    }
    #endregion
}
