/*
 * Drives shared-note synchronisation for the marker database. Web-service status events from the
 * database are republished on the event aggregator, conflicts are shown in a dialog on the UI
 * thread, and a DispatcherTimer periodically runs the database's sharing tasks. The timer runs
 * only while SharingEnabled holds. CheckSharingTimer starts or stops it to match, and it is called
 * after license, access-token and sync-setting events and after every tick. Each tick stops the
 * timer, does its work, picks the next interval and lets CheckSharingTimer restart it. Cleanup
 * detaches the database handlers and stops and drops the timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
    public sealed class NoteSharingMonitor : IMonitor, IHandle<UserAccessTokenEvent>, IHandle<NoteSyncChangedEvent>,
        IHandle<PageSyncChangedEvent>, IHandle<UpdateLicenseStatusEvent>
    {
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly LicenseService fLicenseService;
        private readonly WMarkerDatabase fMarkerDatabase;
        private readonly WViewerPrefs fPrefs;

        private DispatcherTimer fSharingTimer;
        /// <summary>
        /// Set on the first tick that finds a network IP, so the initial bookmark, friend and
        /// subscription sync runs once per monitor.
        /// </summary>
        private bool fInitialized;

        //Constructor:
        public NoteSharingMonitor(ILogEx log, IEventAggregator eventAggregator, LicenseService licenseService, 
                                    WMarkerDatabase markerDatabase, WViewerPrefs prefs)
        {
            fLog = log;

            fEventAggregator = eventAggregator;
            fLicenseService = licenseService;

            fMarkerDatabase = markerDatabase;
            fPrefs = prefs;
            fInitialized = false;

            //Subscribe to the notifications we are concerned with.

            //Conflicts:
            fMarkerDatabase.WebServiceConflict += OnSharingConflict;
            //Run:
            fMarkerDatabase.WebServiceRunTasks += OnRunSharingTasks;
            //Web Service Started:
            fMarkerDatabase.WebServiceStarted += OnWebServiceStarted;
            //Web Service Ready:
            fMarkerDatabase.WebServiceReady += OnWebServiceReady;
            //Web Service Failed:
            fMarkerDatabase.WebServiceFailed += OnWebServiceFailed;
            //Subscribe Success
            fMarkerDatabase.SubscribeSuccess += OnSubscribeSuccess;
            //Subscribe Failure
            fMarkerDatabase.SubscribeFailed += OnSubscribeFailed;

            // Registers this instance for the IHandle messages it implements.
            fEventAggregator.Subscribe(this);

            //Set up our timer:
            fSharingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            // The timer is created stopped with a 1 s interval; it first starts when
            // CheckSharingTimer finds sharing enabled.
            fSharingTimer.Tick += RunSharingTasksTimerTick;
        }

        public bool SharingEnabled
        {
            get
            {
                var ret = fPrefs.SyncingEnabled;
                // Sharing needs both the user's syncing preference and a license registered with
                // an auth token; if either is missing, sharing is off.
                if (!fLicenseService.RegisteredWithAuthToken)
                {
                    ret = false;
                }

                return ret;
            }
        }

        public void CheckSharingTimer()
        {
            try
            {
                // Only the two mismatched cases act; when the timer already matches SharingEnabled
                // nothing changes, so repeated calls are harmless.
                var sharingEnabled = SharingEnabled;

                //We want sharing to be off but the timer is on:
                if (fSharingTimer.IsEnabled && (!sharingEnabled))
                {
                    fSharingTimer.Stop();
                }
                else
                {
                    //We want sharing to be on, but the timer is off:
                    if (!(fSharingTimer.IsEnabled) && (sharingEnabled))
                    {
                        fSharingTimer.Start();
                    }
                }
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }

        private void RunSharingTasksTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first keeps the timer from ticking again while tasks run, and lets the
                // new Interval take effect when CheckSharingTimer restarts it. If sharing is off,
                // the method returns with the timer left stopped.
                fSharingTimer.Stop();

                if (!SharingEnabled)
                {
                    return;
                }

                if (SystemProfile.HasNetworkIP)
                {
                    fMarkerDatabase.RunSharingTasks();

                    // Normally the next tick follows the database's suggested interval. The first
                    // networked tick overrides it with 5 s so the subscription and sync started
                    // below are followed up soon.
                    fSharingTimer.Interval = TimeSpan.FromMilliseconds(fMarkerDatabase.BestTaskInterval);

                    if (!fInitialized)
                    {
                        //Set the interval to 5 seconds for taking care of initial subscription and sync.
                        fSharingTimer.Interval = TimeSpan.FromMilliseconds(5000);

                        fInitialized = true;

                        fMarkerDatabase.SyncAutomaticBookmarks();
                        fMarkerDatabase.SyncFriends();
                        fMarkerDatabase.CheckForSubscriptions();

                    }

                    fLog.Light("Run sharing tasks. Next interval set to: {0}", fSharingTimer.Interval);
                }
                else
                {
                    // Without an IP the timer backs off to 15 s. The log line is written only when
                    // coming from a shorter interval, for example 1000 ms to 15000 ms, so a run of
                    // offline ticks at 15 s logs once.
                    if (fSharingTimer.Interval.TotalMilliseconds < 15000)
                    {
                        fLog.Light("Run sharing tasks. No Network IP or no personalized license.");
                    }                    
                    fSharingTimer.Interval = TimeSpan.FromMilliseconds(15000);
                }
               
                // Restarts the timer with the chosen interval if sharing is still enabled.
                CheckSharingTimer();
            }
            catch (Exception ex)
            {
                fLog.Error(ex);
            }

        }

        private void OnRunSharingTasks(object sender, EventArgs e)
        {
            if (fSharingTimer.IsEnabled)
            {
                fSharingTimer.Stop();
            }
            // A run request does not run tasks at once; it reschedules the next tick for 3 s from
            // now, replacing any pending interval.
            fSharingTimer.Interval = TimeSpan.FromMilliseconds(3000);
            // The log is skipped when sharing is off because CheckSharingTimer will then leave the
            // timer stopped.
            if (SharingEnabled)
            {
                fLog.Light("Run sharing tasks request. Next interval adjusted to: {0}", fSharingTimer.Interval);
            }
            CheckSharingTimer();
        }

        private void OnSharingConflict(object sender, WNoteSharingConflicts data)
        {
            fLog.Light("Process sharing conflicts.");
            
            //We can't raise a window from this thread, we need to send it back to the GUI thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                 new Action<WNoteSharingConflicts>(
                     delegate(WNoteSharingConflicts arg)
                     {
                         // This delegate runs on the UI thread, where the conflicts passed as the
                         // BeginInvoke argument are loaded into a resolution view model and shown
                         // as a dialog.
                         var vm = IoC.Get<ConflictResolutionViewModel>();

                         vm.Init(arg);
                         var manager = IoC.Get<IWindowManager>();
                         if (manager != null)
                         {
                             manager.ShowDialog(vm);
                         }
                     }), data);
        }
        
        #region Event Handlers

        /// <summary>
        /// The handlers in this region only translate database events into aggregator events,
        /// carrying the failure message where there is one.
        /// </summary>
        private void OnWebServiceStarted(object sender, EventArgs e)
        {
            fEventAggregator.Publish(new NoteSharingStartedEvent());
        }

        private void OnWebServiceFailed(object sender, WebServiceFailedEventArgs e)
        {
            fEventAggregator.Publish(new NoteSharingFailedEvent(e.Message));
        }

        private void OnWebServiceReady(object sender, EventArgs e)
        {
            fEventAggregator.Publish(new NoteSharingReadyEvent());
        }

        private void OnSubscribeFailed(object sender, WebServiceFailedEventArgs e)
        {
            fEventAggregator.Publish(new NoteSharingSubscribeFailedEvent(e.Message));
        }

        private void OnSubscribeSuccess(object sender, EventArgs e)
        {
            fEventAggregator.Publish(new NoteSharingSubscribeSuccessEvent());
        }
        #endregion

        #region IHandle Event Handlers
        public void Handle(UserAccessTokenEvent message)
        {
            CheckSharingTimer();
        }

        public void Handle(NoteSyncChangedEvent message)
        {
            CheckSharingTimer();
        }

        public void Handle(UpdateLicenseStatusEvent message)
        {
            // Only a finished license update is acted on, since it can change
            // RegisteredWithAuthToken and so SharingEnabled.
            if (message.State == UpdateLicenseState.Finished)
            {
                CheckSharingTimer();
            }
        }

        public void Handle(Bookshelf.Shell.Events.PageSyncChangedEvent message)
        {
            // Page sync changes trigger an automatic-bookmark sync directly, without checking
            // SharingEnabled or the network.
            fMarkerDatabase.SyncAutomaticBookmarks();
        }
        #endregion

        public void Cleanup()
        {
            //Remove Delegates
            fMarkerDatabase.WebServiceConflict -= OnSharingConflict;
            fMarkerDatabase.WebServiceRunTasks -= OnRunSharingTasks;
            fMarkerDatabase.WebServiceStarted -= OnWebServiceStarted;
            fMarkerDatabase.WebServiceFailed -= OnWebServiceFailed;
            fMarkerDatabase.WebServiceReady -= OnWebServiceReady;
            fMarkerDatabase.SubscribeSuccess -= OnSubscribeSuccess;
            fMarkerDatabase.SubscribeFailed -= OnSubscribeFailed;
            
            if (fSharingTimer.IsEnabled)
            {
                // Stopped before the reference is released so no further ticks reach the handlers.
                fSharingTimer.Stop();
            }
            fSharingTimer = null;
        }
    }
}
