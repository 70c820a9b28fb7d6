using System;
using System.Management;
using Microsoft.Win32;

namespace Bookshelf.Shell
{
	/// <summary>
	/// Identifiers of this computer used to bind the licence to it: the serial number of the first physical disk and
	/// the Windows installation's id (MachineGuid). Empty when Windows does not tell.
	/// </summary>
	public class DeviceID
	{
		private const string cCryptographyKey = @"SOFTWARE\Microsoft\Cryptography";
		private string fPrimaryDiskSN;
		private string fOSID;

		public string PrimaryDiskSN
		{
			get
			{
				if (fPrimaryDiskSN == null)
				{
					fPrimaryDiskSN = string.Empty;
					try
					{
						using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive WHERE Index = 0"))
						{
							foreach (ManagementBaseObject disk in searcher.Get())
							{
								fPrimaryDiskSN = Convert.ToString(disk["SerialNumber"]).Trim();
							}
						}
					}
					catch (Exception)
					{
						// no WMI: no disk serial number
					}
				}
				return fPrimaryDiskSN;
			}
		}

		public string OSID
		{
			get
			{
				if (fOSID == null)
				{
					fOSID = string.Empty;
					try
					{
						using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
						using (RegistryKey key = root.OpenSubKey(cCryptographyKey))
						{
							fOSID = key == null ? string.Empty : Convert.ToString(key.GetValue("MachineGuid", string.Empty));
						}
					}
					catch (Exception)
					{
						// no registry: no installation id
					}
				}
				return fOSID;
			}
		}
	}
}
