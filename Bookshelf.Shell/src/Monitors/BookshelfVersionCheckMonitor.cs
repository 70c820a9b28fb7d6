/*
 * Runs version checks for the application itself. A background check keeps its view model until it
 * completes and shows a dialog only when a newer version exists, while a user-requested check
 * shows the dialog at once. fIsBusy stays set from the moment a check is accepted until its dialog
 * closes or the background check finds nothing, and Handle turns requests away during that time.
 */
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// Centralizes the handling of BookshelfVersionCheckEvents
	/// 
	/// The constructor takes a reference to the Caliburn.Micro.IEventAggregator object.  Both this and the
	///  BookshelfVersionCheckViewModel are provided by the IOC container (Autofac)
	/// </summary>
	/// <seealso cref="Bookshelf.Shell.Monitors.NetworkMonitor"/>
	/// <seealso cref="Bookshelf.Shell.Shell"/>
	public class BookshelfVersionCheckMonitor : IMonitor, IHandle<BookshelfVersionCheckEvent>
	{
		private readonly IEventAggregator fEventAggregator;
		private readonly NetworkMonitor fNetMon;
		private readonly WViewerPrefs fPrefs;
		/// <summary>
		/// Guards only the test-and-set of fIsBusy at the start of Handle; later updates to fIsBusy
		/// and fViewModel happen outside it.
		/// </summary>
		private readonly object fLock;
		private BookshelfVersionCheckViewModel fViewModel;
		private bool fIsBusy;

		public BookshelfVersionCheckMonitor(IEventAggregator eventAggregator, NetworkMonitor netMon, WViewerPrefs prefs)
		{
			fEventAggregator = eventAggregator;
			fNetMon = netMon;
			fPrefs = prefs;
			fLock = new object();
			fIsBusy = false;
			fEventAggregator.Subscribe(this);
		}

		#region IMonitor Member functions

		public void Cleanup()
		{
		}
		#endregion

		#region Event Handlers

		public void Handle(BookshelfVersionCheckEvent message)
		{
			lock (fLock)
			{
				// Example: with fIsBusy true and fViewModel null (a dialog queued or open), Handle
				// returns here; with fIsBusy true and a view model that is no longer busy, it
				// falls through and starts over.
				if (fIsBusy && (fViewModel == null || fViewModel.IsBusy)) // a background check that failed ends the busy time
				{
					return;
				}
				fIsBusy = true;
			}

			if (!fNetMon.IsOnline(message.ShowMessage))
			{
				fIsBusy = false;
				return;
			}

			if (!message.ShowMessage) // hidden check (check in background)
			{
				if (fViewModel != null && fViewModel.IsBusy)
				{
					fIsBusy = false;
					return;
				}
				// An idle leftover view model is detached and cancelled before a fresh one
				// replaces it.
				if (fViewModel != null)
				{
					fViewModel.CheckCompleted -= OnVersionCheckCompleted;
					fViewModel.CancelVersionCheck();
					fViewModel = null;
				}
				fViewModel = IoC.Get<BookshelfVersionCheckViewModel>();
				if (!fViewModel.CanVersionCheck())
				{
					fViewModel.CancelVersionCheck();
					fViewModel = null;
					fIsBusy = false;
					return;
				}
				// fIsBusy stays true here; OnVersionCheckCompleted or the dialog callback clears
				// it later.
				fViewModel.CheckCompleted += OnVersionCheckCompleted;
			}
			else // show modal version check dialog (check now)
			{
				var vm = IoC.Get<BookshelfVersionCheckViewModel>();
				ShowDialog(vm);
			}
		}

		private void OnVersionCheckCompleted(object sender, EventArgs e)
		{
			if (fViewModel == null)
			{
				return;
			}

			fViewModel.CheckCompleted -= OnVersionCheckCompleted;
			if (fViewModel.HasNewVersion)
			{
				ShowDialog(fViewModel);
			}
			else
			{
				fViewModel = null;
				fIsBusy = false;
			}
		}

		private void ShowDialog(BookshelfVersionCheckViewModel vm)
		{
			// The dialog is queued with BeginInvoke, so fViewModel is cleared at the end of this
			// method before the dialog shows, and fIsBusy is cleared only after the modal dialog
			// is closed.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
				new Action<BookshelfVersionCheckViewModel>((param) =>
				{
					var manager = IoC.Get<IWindowManager>();
					manager.ShowDialog(param);
					if (param.Accepted)
					{
						fEventAggregator.Publish(new ShowViewEvent(ViewKind.Update, vm.DownloadUrl));
					}
					else if (param.HasNewVersion)
					{
						// Declining while a newer version exists stores the
						// PostponeSoftwareVersionCheck preference; declining when there is no new
						// version stores nothing.
						fPrefs.SetValue("PostponeSoftwareVersionCheck", "YES");
					}
					fIsBusy = false;
				}), vm);
			fViewModel = null;
		}
		#endregion
	}
}
