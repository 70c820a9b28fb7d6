using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// PickListMonitor - on PickListCheckEvent loads the user's pick list; the bookshelf shows it while a choice is to
	///  be submitted (PickListStateEvent with SubmitPending). Once there is none, or it is submitted or cancelled, the
	///  event the check was asked for (e.g. an UpdateLicenseEvent) is published.
	/// </summary>
	public class PickListMonitor : IMonitor, IHandle<PickListCheckEvent>, IHandle<PickListStateEvent>
	{
		private readonly IEventAggregator fEventAggregator;
		private PickListViewModel fPickList;
		private object fNextEvent;

		public PickListMonitor(IEventAggregator eventAggregator)
		{
			fEventAggregator = eventAggregator;
			fEventAggregator.Subscribe(this);
		}

		public void Handle(PickListCheckEvent message)
		{
			fNextEvent = message.NextEvent;
			if (fPickList == null)
			{
				fPickList = IoC.Get<PickListViewModel>();
				fPickList.LoadPickList();
			}
		}

		public void Handle(PickListStateEvent message)
		{
			if (message.SubmitPending || message.PickListViewModel != fPickList)
			{
				return;
			}
			fPickList = null;
			object next = fNextEvent;
			fNextEvent = null;
			if (next != null)
			{
				fEventAggregator.Publish(next);
			}
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fEventAggregator.Unsubscribe(this);
			fNextEvent = null;
		}
		#endregion
	}
}
