/*
 * Reports network connectivity. It forwards the operating system's network availability changes to
 * the event aggregator as NetworkAvailabilityEvent messages, and it answers on-demand online
 * checks from SystemProfile.HasNetworkIP, optionally telling the user through a dialog when
 * offline. The handler attached in the constructor stays attached until Cleanup removes it.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
    public class NetworkMonitor : IMonitor
    {
        private readonly IEventAggregator fEventAggregator;
        private readonly IBrand fBrand;
        private readonly ILogEx fLog;

        public NetworkMonitor(IEventAggregator eventAggregator, IBrand brand, ILogEx log)
        {
            fEventAggregator = eventAggregator;
            fBrand = brand;
            fLog = log;

            // Subscribing can raise a SocketException; it is logged and swallowed, so the monitor
            // is still built but then publishes no availability events.
            try
            {
                NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            }
            catch (SocketException se)
            {
                fLog.Error(se);
            }
        }

        public bool IsOnline(bool showMessageIfOffline)
        {
            // Online here means the machine holds a network IP, not that any particular server is
            // reachable.
            if (SystemProfile.HasNetworkIP)
                return true;

            if (showMessageIfOffline)
            {
                // BeginInvoke queues the dialog on the UI thread and returns at once, so the
                // caller gets false before the message appears.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        var vm = IoC.Get<MessageViewModel>();

                        vm.DisplayName = Resources.NoNetworkTitle;
                        vm.Instruction = string.Format(Resources.NoNetworkFoundMessage, fBrand.BrandName);

                        vm.CancelText = string.Empty;
                        vm.AcceptText = Resources.OK;

                        var windowManager = IoC.Get<IWindowManager>();
                        windowManager.ShowDialog(vm);
                    }));
            }

            return false;
        }


        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // Both values are sent because they can differ: whether the system reports a network
            // as available, and whether an IP is currently held.
            fEventAggregator.Publish(new NetworkAvailabilityEvent(e.IsAvailable, SystemProfile.HasNetworkIP));
        }

        public void Cleanup()
        {
            try
            {
                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }
    }
}
