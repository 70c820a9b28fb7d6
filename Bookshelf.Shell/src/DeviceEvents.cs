using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Bookshelf.Base;

namespace Bookshelf.Shell
{
	/// <summary>
	/// Drives that come and go: a disc put in or taken out, a removable disk plugged in or out, a network drive
	/// connected. The drives are looked at every two seconds from the first use on; those ready at the first look come as new.
	/// </summary>
	public static class DeviceEvents
	{
		private const int cInterval = 2000;

		private static readonly object fLock = new object();
		private static Dictionary<string, DriveType> fDrives = new Dictionary<string, DriveType>(StringComparer.OrdinalIgnoreCase);
		private static readonly Timer fTimer = new Timer(Poll, null, cInterval, cInterval);

		public static event EventHandler<DeviceEventArgs> MediaInserted;
		public static event EventHandler<DeviceEventArgs> MediaRemoved;
		public static event EventHandler<DeviceEventArgs> NetworkAdded;
		public static event EventHandler<DeviceEventArgs> RemovableDiskAdded;
		public static event EventHandler<DeviceEventArgs> RemovableDiskRemoved;

		/// <summary>The drives other than fixed disks that have their medium, by root ("E:\").</summary>
		private static Dictionary<string, DriveType> ReadyDrives()
		{
			var drives = new Dictionary<string, DriveType>(StringComparer.OrdinalIgnoreCase);
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				try
				{
					if (drive.DriveType != DriveType.Fixed && drive.IsReady)
					{
						drives[drive.Name] = drive.DriveType;
					}
				}
				catch (IOException)
				{
					// a drive that cannot be asked is not ready
				}
			}
			return drives;
		}

		private static void Poll(object state)
		{
			if (!Monitor.TryEnter(fLock))
			{
				return;
			}
			try
			{
				Dictionary<string, DriveType> before = fDrives;
				Dictionary<string, DriveType> now = ReadyDrives();
				fDrives = now;
				foreach (KeyValuePair<string, DriveType> drive in now)
				{
					if (!before.ContainsKey(drive.Key))
					{
						Raise(drive.Value == DriveType.CDRom ? MediaInserted : drive.Value == DriveType.Removable ? RemovableDiskAdded : drive.Value == DriveType.Network ? NetworkAdded : null, drive.Key);
					}
				}
				foreach (KeyValuePair<string, DriveType> drive in before)
				{
					if (!now.ContainsKey(drive.Key))
					{
						Raise(drive.Value == DriveType.CDRom ? MediaRemoved : drive.Value == DriveType.Removable ? RemovableDiskRemoved : null, drive.Key);
					}
				}
			}
			finally
			{
				Monitor.Exit(fLock);
			}
		}

		private static void Raise(EventHandler<DeviceEventArgs> handler, string drive)
		{
			if (handler != null)
			{
				handler(null, new DeviceEventArgs(drive));
			}
		}
	}
}
