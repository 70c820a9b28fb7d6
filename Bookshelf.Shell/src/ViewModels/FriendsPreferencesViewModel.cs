/*
 * Backs the friends page of the preferences dialog by mirroring the marker database's friend list
 * into an observable collection of item view models for the view to bind to. Adding or removing a
 * friend changes both the collection and the database, then syncs the database. Adding works only
 * when the license service reports registration with an auth token; otherwise a dialog offers to
 * update the license. The list is rebuilt from the database on Load, after a sync, and again
 * whenever a NoteSharingReadyEvent arrives through the aggregator the constructor subscribes to.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Caliburn.Micro;
using Bookshelf.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Tasks;
using Bookshelf.Shell.Properties;

namespace Bookshelf.Shell.ViewModels
{
    using Shell = Bookshelf.Shell;
    public class FriendsPreferencesViewModel : PreferencePageViewModel, IHandle<NoteSharingReadyEvent>
    {
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly ImageResource fImageResource;
        private readonly LicenseService fLicenseService;
        private readonly WMarkerDatabase fMarkerDatabase;

        /// <summary>
        /// Both entry fields start as empty strings rather than null, so Equals in the setters and
        /// Trim in CanAddFriend can be called on them from the start.
        /// </summary>
        private string fFriendName = string.Empty;
        private string fFriendEmail = string.Empty;
        private FriendItemViewModel fSelectedFriend = null;
        private ObservableCollection<FriendItemViewModel> fFriends = null;

        // constructor
        public FriendsPreferencesViewModel(ILogEx log, IEventAggregator eventAggregator, ImageResource imageResource, LicenseService licenseService, WMarkerDatabase markerDatabase, WViewerPrefs prefs) : base(prefs)
        {
            fLog = log;
            fEventAggregator = eventAggregator;
            fImageResource = imageResource;
            fLicenseService = licenseService;
            fMarkerDatabase = markerDatabase;

            Image = fImageResource.Person32;
            Label = Shell.Properties.Resources.Friends;

            // Subscribing here is what routes NoteSharingReadyEvent to Handle below.
            fEventAggregator.Subscribe(this);
        }

        // public properties:

        public string NewFriendName
        {
            get
            {           
                return fFriendName;
            }
            set
            {
                // Null is normalized to empty so the field never holds null.
                if (value == null) { value = string.Empty; }
                if (fFriendName.Equals(value)) { return; }
                fFriendName = value;

                // Only CanAddFriend is notified here, so a change made from code must raise its
                // own NewFriendName notification for the text box to update, as AddFriend does.
                this.NotifyOfPropertyChange(() => CanAddFriend);
            }
        }

        public string NewFriendEmail
        {
            get
            {
                return fFriendEmail;
            }
            set
            {
                if (value == null) { value = string.Empty; }
                if (fFriendEmail.Equals(value)) { return; }
                fFriendEmail = value;

                this.NotifyOfPropertyChange(() => CanAddFriend);
            }
        }

        public FriendItemViewModel SelectedFriend
        {
            get { return fSelectedFriend; }
            set
            {
                fSelectedFriend = value;
                this.NotifyOfPropertyChange(() => CanRemoveFriend);
            }
        }

        public ObservableCollection<FriendItemViewModel> Friends
        {
            // Created on first read, so the property never returns null.
            get { return fFriends ?? (fFriends = new ObservableCollection<FriendItemViewModel>()); }
        }

        public bool CanAddFriend
        {
            get
            {
                bool canAdd = true;
                // Text is trimmed first, so whitespace-only input counts as empty; a name of "  "
                // with any email gives false.
                if (NewFriendName.Trim().Length == 0 || NewFriendEmail.Trim().Length == 0) { canAdd = false; }
                return canAdd; 
            }
        }

        public void AddFriend()
        {
            if (fLicenseService.RegisteredWithAuthToken)
            {
                // Name and email are trimmed before they are stored, so " Ann " is saved as "Ann".
                WFriend friend = new WFriend(NewFriendName.Trim(), NewFriendEmail.Trim(), false);
                FriendItemViewModel item = new FriendItemViewModel(friend.Name, friend.Email, false);
                // The new row is shown right away with false for its last argument;
                // LoadFriendsList later takes that value from HasValidAccount in the database.
                Friends.Add(item);

                // throw it into the markerdatabase
                fMarkerDatabase.AddFriend(friend);
                fMarkerDatabase.SyncFriends();

                // Clearing both fields makes CanAddFriend false until the user types again.
                NewFriendName = string.Empty;
                this.NotifyOfPropertyChange(() => NewFriendName);
                NewFriendEmail = string.Empty;
                this.NotifyOfPropertyChange(() => NewFriendEmail);

                this.NotifyOfPropertyChange(() => CanAddFriend);
            }
            else
            {
                // put up a you need to sign in dialog, then publish a change license event :)
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    var uc = IoC.Get<MessageViewModel>();
                    uc.DisplayName = Shell.Properties.Resources.AddFriendWarningTitle;
                    uc.AcceptText = Shell.Properties.Resources.UpdateLicense;
                    uc.Instruction = Shell.Properties.Resources.AddFriendWarningLine1;
                    uc.Description = Shell.Properties.Resources.AddFriendWarningLine2;
                    if (IoC.Get<IWindowManager>().ShowDialog(uc) == true)
                    {
                        fEventAggregator.Publish(new UpdateLicenseEvent(false));
                    }
                }));
            }
        }

        public bool CanRemoveFriend
        {
            get { return SelectedFriend != null; }
        }

        public void RemoveFriend()
        {
            if (SelectedFriend != null)
            {
                // The email is read before removal, so the database delete still has it if
                // removing the item from the bound list changes SelectedFriend.
                string email = SelectedFriend.Email;

                try
                {
                    Friends.Remove(SelectedFriend);
                }
                catch (Exception ex)
                {
                    fLog.Error(ex);
                }

                // remove from the marker database
                fMarkerDatabase.DeleteFriendEmail(email);
                fMarkerDatabase.SyncFriends();
            }
        }


        // overrides:
        public override void Load()
        {
            base.Load();
            
            // Check with online to see if we have any changes to our friends list
            fMarkerDatabase.SyncFriends();

            // Runs after the sync so the rebuilt list reflects any changes fetched online.
            LoadFriendsList();
        }

        // event to refresh friends list
        public void Handle(NoteSharingReadyEvent e)
        {
            LoadFriendsList();
        }

        // helpers:
        protected void LoadFriendsList()
        {
            // Clearing first keeps the rebuild from duplicating rows on repeated loads or events.
            Friends.Clear();
            foreach (WFriend friend in fMarkerDatabase.GetFriends())
            {
                Friends.Add(new FriendItemViewModel(friend.Name, friend.Email, friend.HasValidAccount));
            }
        }

    }
}
