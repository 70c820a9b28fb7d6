/*
 * Runs a subscribe-by-email dialog. Subscribe passes the trimmed email to the marker database, and
 * the outcome returns as aggregator events handled by the two Handle methods. Busy and the trimmed
 * email decide CanSubscribe, which Caliburn.Micro uses to enable the Subscribe action. A success
 * closes the dialog unless a failure message is showing; a failure shows its message and keeps the
 * dialog open. Dialog state is persisted under the key "SubscribeDialog" once the view attaches.
 */
using System;
using System.Linq.Expressions;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;

using Bookshelf.Shell.Events;


namespace Bookshelf.Shell.ViewModels
{
    public class SubscribeViewModel : Screen, IHandle<NoteSharingSubscribeSuccessEvent>,
                                                IHandle<NoteSharingSubscribeFailedEvent>
    {
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly WViewerPrefs fPrefs;
        private readonly WMarkerDatabase fMarkerDatabase;


        private PersistState fPersistState;
        private bool fBusy;
        private string fMessage;
        private string fEmail;
        private bool fShowMessage;


        public SubscribeViewModel(ILogEx log, IEventAggregator eventAggregator, WViewerPrefs prefs,
                                    WMarkerDatabase markerDatabase)
        {
            fLog = log;
            fEventAggregator = eventAggregator;
            fPrefs = prefs;
            fMarkerDatabase = markerDatabase;

            // The subscription lets the success and failed events reach the Handle methods of this
            // instance.
            fEventAggregator.Subscribe(this);

            fEmail = string.Empty;
            fMessage = string.Empty;
            SubscribeSuccess = null;

            ViewAttached += OnViewAttached;
        }


        private void OnViewAttached(object sender, ViewAttachedEventArgs e)
        {
            // The view exists only once attached, so PersistState is bound to it here rather than
            // in the constructor.
            PersistState.AttachView(e.View, false);
            DisplayName = Properties.Resources.Subscribe;
        }

        #region Bindable Properties

        public PersistState PersistState
        {
            // Created on first read and then reused, so each attach uses the same persisted
            // "SubscribeDialog" state.
            get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "SubscribeDialog")); }
        }

        public bool Busy
        {
            get { return fBusy; }
            private set
            {
                if (fBusy != value)
                {
                    fBusy = value;
                    NotifyOfPropertyChange(() => Busy);
                    // CanSubscribe depends on Busy, so it is re-announced with it.
                    NotifyOfPropertyChange(() => CanSubscribe);
                }
            }
        }
        public bool? SubscribeSuccess { get; private set; }
        public string Message
        {
            get { return fMessage; }
            private set
            {
                // Null is ignored; fMessage starts as string.Empty, so the Equals call always has
                // a non-null receiver.
                if (value != null && !fMessage.Equals(value))
                {
                    fMessage = value;
                    NotifyOfPropertyChange(() => Message);
                }
            }
        }
        public string Email
        {
            get { return fEmail; }
            set
            {
                if (value != null && !fEmail.Equals(value))
                {
                    fEmail = value;
                    // Only CanSubscribe is re-announced; no Email notification is raised.
                    NotifyOfPropertyChange(() => CanSubscribe);
                }
            }
        }
        public bool ShowMessage
        {
            get { return fShowMessage; }
            private set
            {
                if (fShowMessage != value)
                {
                    fShowMessage = value;
                    NotifyOfPropertyChange(() => ShowMessage);
                }
            }
        }

        #endregion

        public bool CanSubscribe
        {
            get
            {
                // Whitespace-only input counts as empty: "  " trims to length 0, so the action
                // stays disabled, as it also does while Busy.
                string email = string.Empty;
                if (fEmail != null)
                {
                    email = fEmail.Trim();
                }

                return email.Length > 0 && !Busy;
            }
        }
        /// <summary>
        /// Success is not set here but arrives through Handle(NoteSharingSubscribeSuccessEvent).
        /// Only a synchronous exception from SubscribeWithEmail is handled inline, by showing its
        /// message and marking the attempt failed.
        /// </summary>
        public void Subscribe()
        {
            Message = string.Empty;
            ShowMessage = false;

            try
            {
                Busy = true;

                fMarkerDatabase.SubscribeWithEmail(fEmail.Trim());
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
                Message = ex.Message;
                ShowMessage = true;
                Busy = false;
                SubscribeSuccess = false;
            }
        }

        /// <summary>
        /// Marks the attempt failed before closing, so the owner reads false after the dialog
        /// closes.
        /// </summary>
        public void SubscribeCancel()
        {
            Busy = false;
            SubscribeSuccess = false;
            try
            {
                TryClose();
            }
            catch (NotSupportedException)
            {
                // ignore - this always seem to happen - even tho works fine
            }
        }

        public void Handle(NoteSharingSubscribeSuccessEvent e)
        {
            Busy = false;
            SubscribeSuccess = true;
            // If a failure message is visible, the dialog stays open so the message can still be
            // read.
            if (ShowMessage)
            {
                return;
            }

            try
            {
                TryClose();
            }
            catch (NotSupportedException)
            {
                // ignore - this always seem to happen - even tho works fine
            }
        }
        /// <summary>
        /// A failure keeps the dialog open, shows the event's message and re-enables Subscribe by
        /// clearing Busy.
        /// </summary>
        public void Handle(NoteSharingSubscribeFailedEvent e)
        {
            Message = e.Message;
            ShowMessage = true;
            Busy = false;
            SubscribeSuccess = false;
        }
    }
}
