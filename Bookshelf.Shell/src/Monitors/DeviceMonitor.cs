using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// DeviceMonitor - Centralizes the handling of DeviceEvents that get broadcast on the message bus that contains all the
	///  runtime Bookshelf device events.
	/// </summary>
	/// <remarks>
	///	The constructor takes a reference to the Caliburn.Micro.IEventAggregator object for the purpose of relaying events
	///  to subscribers in a loosely coupled fashion.  It is provided by the IOC container (Autofac).
	/// </remarks>
	/// <seealso cref="Bookshelf.Base.WAssetManager"/>
	/// <seealso cref="Bookshelf.Shell.Shell"/>
	public class DeviceMonitor : IMonitor
	{
		private readonly IEventAggregator fEventAggregator;


		/// <summary>
		/// Only removal events are relayed on the message bus here. Arrivals go from
		/// AssetPathMonitor directly to WAssetManager.
		/// </summary>
		public DeviceMonitor(IEventAggregator eventAggregator)
		{
			fEventAggregator = eventAggregator;
			DeviceEvents.MediaRemoved += OnMediaRemoved;
			DeviceEvents.RemovableDiskRemoved += OnRemovableDiskRemoved;
		}

		private void OnRemovableDiskRemoved(object sender, DeviceEventArgs e)
		{
			fEventAggregator.Publish(new DeviceEvent(DeviceEventKind.RemoveableDiskRemoved, e.Drive));
		}

		private void OnMediaRemoved(object sender, DeviceEventArgs e)
		{
			fEventAggregator.Publish(new DeviceEvent(DeviceEventKind.MediaRemoved, e.Drive));
		}

		#region IMonitor interface

		/// <summary>
		/// DeviceEvents is static, so both handlers must be detached here or this instance stays
		/// reachable and keeps publishing.
		/// </summary>
		public void Cleanup()
		{
			DeviceEvents.MediaRemoved -= OnMediaRemoved;
			DeviceEvents.RemovableDiskRemoved -= OnRemovableDiskRemoved;
		}
		#endregion
	}
}
