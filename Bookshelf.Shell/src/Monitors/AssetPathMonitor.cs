/*
 * Turns device arrival and removal notices from the static DeviceEvents source into drive updates
 * on the WAssetManager. Removable disks, network drives and inserted media are added with a
 * matching DriveType, and both kinds of removal call RemoveDrive.
 */
using System.IO;
using Bookshelf.Base;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// This class monitors media, disk, and network related events and relays them efficiently to the
	/// WAssetManager object.
	/// <seealso cref="Bookshelf.Base.WAssetManager"/>
	/// <seealso cref="Bookshelf.Shell.Monitors.DeviceMonitor"/>
	/// </summary>
	internal class AssetPathMonitor : IMonitor
	{
		private readonly WAssetManager fManager;

		public AssetPathMonitor(WAssetManager manager)
		{
			fManager = manager;
			
			// These are static events, so the handlers keep this instance reachable until Cleanup
			// detaches them.
			DeviceEvents.MediaInserted += OnMediaInserted;
			DeviceEvents.NetworkAdded += OnNetworkAdded;
			DeviceEvents.RemovableDiskAdded += OnRemovableDiskAdded;
			DeviceEvents.MediaRemoved += OnMediaRemoved;
			DeviceEvents.RemovableDiskRemoved += OnRemovableDiskRemoved;
		}

		public void Cleanup()
		{
			DeviceEvents.MediaInserted -= OnMediaInserted;
			DeviceEvents.NetworkAdded -= OnNetworkAdded;
			DeviceEvents.RemovableDiskAdded -= OnRemovableDiskAdded;
			DeviceEvents.MediaRemoved -= OnMediaRemoved;
			DeviceEvents.RemovableDiskRemoved -= OnRemovableDiskRemoved;
		}

		private void OnRemovableDiskRemoved(object sender, DeviceEventArgs e)
		{
			// Disk removal and media removal both drop the drive in the same way; the DriveType
			// matters only when a drive is added.
			fManager.RemoveDrive(e.Drive);
		}

		private void OnMediaRemoved(object sender, DeviceEventArgs e)
		{
			fManager.RemoveDrive(e.Drive);
		}

		private void OnRemovableDiskAdded(object sender, DeviceEventArgs e)
		{
			fManager.AddDrive(e.Drive, DriveType.Removable);
		}

		private void OnNetworkAdded(object sender, DeviceEventArgs e)
		{
			fManager.AddDrive(e.Drive, DriveType.Network);
		}

		private void OnMediaInserted(object sender, DeviceEventArgs e)
		{
			fManager.AddDrive(e.Drive, DriveType.CDRom);
		}
	}
}
