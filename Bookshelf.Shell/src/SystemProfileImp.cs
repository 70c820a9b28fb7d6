/*
 * Collects facts about the host Windows machine from the registry, WMI, Win32 calls and the
 * network adapter list, and derives identifying seeds and a hashed machine code from them. The
 * static constructor creates the single object, which Instance exposes. Most properties compute
 * their value on the first get and cache it in a field, falling back to "Unknown" or an empty
 * collection when a lookup throws. SeedCandidates, PrimarySeed and DefaultMachineCode build on
 * OperatingSystemID, DiskSerialNumbers, DefaultMACAddress and the DeviceID values, so their
 * results depend on which of those lookups succeed.
 */
using Bookshelf.Base;
using Bookshelf.Core;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Bookshelf.Shell
{
	public class SystemProfileImp
	{
		/// <summary>
		/// Cached hex MAC strings of every Ethernet adapter, built once by MACAddresses.
		/// </summary>
		private StringCollection fMACAddr;
		/// <summary>
		/// Filled by ProcessorType's GetSystemInfo call; ProcessorCount reads the processor count
		/// from it afterwards, so ProcessorType has to run first.
		/// </summary>
		private SYSTEM_INFO fSysInfo;
		private MEMORYSTATUS fMemoryInfo;
		/// <summary>
		/// Unmanaged block from the last GetAdapters call; it stays allocated until the next call
		/// frees it.
		/// </summary>
		private IntPtr fAdaptersBuffer = IntPtr.Zero;
		/// <summary>
		/// Empty means no seed has been chosen yet; PrimarySeed fills it with the first seed
		/// candidate.
		/// </summary>
		private string fPrimarySeed = string.Empty;
		private readonly DeviceID fDeviceId;
		/// <summary>
		/// Created once by the static constructor; every caller shares this object and its caches.
		/// </summary>
		private static readonly SystemProfileImp fInstance;
		private string fOperatingSystemName;
		private string fOperatingSystemProductName;
		private string fOperatingSystemCSD;
		private string fOperatingSystemID;
		private string fInternetExplorerVersion;
		private string fProcessorType;
		private string fProcessorName;
		private string fProcessorCount;
		private string fTotalPhysicalMemory;
		private StringCollection fIPAddr;
		private bool fHasNetwork;
		/// <summary>
		/// Set only after the first HasNetworkIP check has subscribed to availability changes, so a
		/// check that throws is retried on the next get.
		/// </summary>
		private bool fNetworkInit;
		private StringCollection fDiskSerialNumbers;
		private StringCollection fSeedCandidates;
		private string fDefaultMachineCode;

		[DllImport("Kernel32.dll")]
		private static extern void GetSystemInfo(ref SYSTEM_INFO pSI);
		[DllImport("kernel32")]
		private static extern void GlobalMemoryStatus(ref MEMORYSTATUS buf);
		/// <summary>
		/// GetAdapters calls this twice: first with a null buffer to learn the required size, then
		/// with a buffer of that size.
		/// </summary>
		[DllImport("iphlpapi.dll", CharSet = CharSet.Ansi)]
		public static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref Int64 pBufOutLen);

		/// <summary>
		/// Values of SYSTEM_INFO.wProcessorArchitecture; ProcessorType prints the raw number rather
		/// than mapping it to these names.
		/// </summary>
		public const Int32 PROCESSOR_ARCHITECTURE_INTEL = 0;
		public const Int32 PROCESSOR_ARCHITECTURE_MIPS = 1;
		public const Int32 PROCESSOR_ARCHITECTURE_ALPHA = 2;
		public const Int32 PROCESSOR_ARCHITECTURE_PPC = 3;

		private const string CPURegKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
		private const string OSVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
		private const string IEVersionKey = @"SOFTWARE\Microsoft\Internet Explorer";
		/// <summary>
		/// Normalized names that OperatingSystemName returns in place of the registry ProductName
		/// when it can match a version.
		/// </summary>
		private const string WinVistaName = "Microsoft Windows Vista";
		private const string Win7Name = "Microsoft Windows 7";
		private const string Win8Name = "Microsoft Windows 8";
		private const string Win81Name = "Microsoft Windows 8.1";
		private const string Win81And10Name = "Microsoft Windows 8.1/10";
		private const string Win10Name = "Microsoft Windows 10";
		private const string WinXPName = "Microsoft Windows XP";
		private const string WinUnknownName = "Microsoft Windows (Unsupported)";

		/// <summary>
		/// Private, so Instance is the only way to get an object; it builds the DeviceID whose disk
		/// serial and OSID values feed the seed and machine code properties.
		/// </summary>
		private SystemProfileImp()
		{
			fDeviceId = new DeviceID();
			Reset();
		}

		static SystemProfileImp()
		{
			fInstance = new SystemProfileImp();
		}

		public static SystemProfileImp Instance => fInstance;

		/// <summary>
		/// Clears only the OS ID and disk serial caches, so their next get queries WMI again; every
		/// other cached value, including SeedCandidates, stays as it was.
		/// </summary>
		public void Reset()
		{
			fOperatingSystemID = null;
			fDiskSerialNumbers = null;
		}

		public bool IsXPOrNewerOS
		{
			get
			{
				// Version 5.1 passes the first test (major above 4, minor above 0), 5.0 fails both
				// tests, and 6.0 or 10.0 pass the second test on the major number alone.
				if ((Environment.OSVersion.Version.Major > 4 && Environment.OSVersion.Version.Minor > 0) ||
					(Environment.OSVersion.Version.Major > 5))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Raw version strings; OperatingSystemName matches prefixes of OperatingSystemInfo such as
		/// "6.1".
		/// </summary>
		public string OperatingSystemInfo => (Environment.OSVersion.Version.ToString());
		public string CLRVersion => (Environment.Version.ToString());
		public string MachineName => (Environment.MachineName);

		/// <summary>
		/// Return a string that represents the host operating system name
		/// </summary>
		public string OperatingSystemName
		{
			get
			{
				// The name is cached after the first success; if the registry key cannot be
				// opened, the field stays null, so this get returns null and the lookup runs again
				// next time.
				if (fOperatingSystemName == null)
				{
					try
					{
						RegistryKey root = Registry.LocalMachine;
						RegistryKey key = root.OpenSubKey(OSVersionKey);
						if (key != null)
						{
							// A missing ProductName makes the cast yield null and Trim throw,
							// which sends control to the version-based fallback in the catch
							// block.
							string os = ((string)key.GetValue("ProductName")).Trim();
							// A product name such as "Windows 10 Pro" lacks the prefix and is
							// mapped by substring to Win10Name; "Windows 8.1" is tested before
							// "Windows 8" because every 8.1 name also contains "Windows 8".
							if (!os.StartsWith("Microsoft Windows"))
							{
								// If Current PC OS name is not starting with "Microsoft Windows",
								// then try to detect the Good OS name using OSVersion kind.
								if (os.Contains("Vista"))
								{
									os = WinVistaName;
								}
								else if (os.Contains("Windows 7"))
								{
									os = Win7Name;
								}
								else if (os.Contains("Windows 8.1"))
								{
									os = Win81Name;
								}
								else if (os.Contains("Windows 8"))
								{
									os = Win8Name;
								}
								else if (os.Contains("Windows 10"))
								{
									os = Win10Name;
								}
								else
								{
									os = WinUnknownName;
								}
							}
							else if (OperatingSystemInfo.StartsWith("6.0"))
							{
								os = WinVistaName;
							}
							else if (OperatingSystemInfo.StartsWith("6.1"))
							{
								os = Win7Name;
							}
							else if (OperatingSystemInfo.StartsWith("6.2"))
							{
								os = Win8Name;
							}
							else if (OperatingSystemInfo.StartsWith("6.3"))
							{
								os = Win81And10Name;
							}
							else if (OperatingSystemInfo.StartsWith("10.0"))
							{
								os = Win10Name;
							}
							key.Close();
							fOperatingSystemName = os.Trim();
						}

					}
					catch (Exception)
					{
						// Fallback from Environment.OSVersion alone: 5.1 and above give XP, 5.0
						// gives 2000, and 6.0 to 6.3 map as on the registry path. A 6.x version
						// with minor above 3 sets nothing, leaving the field null so the next get
						// tries the registry again.
						Version osVer = Environment.OSVersion.Version;
						if (osVer.Major == 5 && osVer.Minor >= 1)
						{
							fOperatingSystemName = WinXPName;
						}
						else if (osVer.Major == 5)
						{
							fOperatingSystemName = "Microsoft Windows 2000";
						}
						else if (osVer.Major == 6)
						{
							if (osVer.Minor == 0)
							{
								fOperatingSystemName = WinVistaName;
							}
							else if (osVer.Minor == 1)
							{
								fOperatingSystemName = Win7Name;
							}
							else if (osVer.Minor == 2)
							{
								fOperatingSystemName = Win8Name;
							}
							else if (osVer.Minor == 3)
							{
								fOperatingSystemName = Win81And10Name;
							}
						}
						else if (osVer.Major == 10)
						{
							fOperatingSystemName = Win10Name;
						}
						else
						{
							fOperatingSystemName = WinUnknownName;
						}
					}
				}
				return fOperatingSystemName;
			}
		}

		public string OperatingSystemProductName
		{
			get
			{
				// Unlike OperatingSystemName, this returns the trimmed ProductName unchanged; a
				// missing value throws on Trim and caches "Unknown".
				if (fOperatingSystemProductName == null)
				{
					try
					{
						RegistryKey root = Registry.LocalMachine;
						RegistryKey key = root.OpenSubKey(OSVersionKey);
						if (key != null)
						{
							string s = ((string)key.GetValue("ProductName")).Trim();
							key.Close();
							fOperatingSystemProductName = s.Trim();
						}
					}
					catch (Exception)
					{
						fOperatingSystemProductName = "Unknown";
					}
				}
				return fOperatingSystemProductName;
			}
		}

		public string OperatingSystemCSD
		{
			get
			{
				if (fOperatingSystemCSD == null)
				{
					try
					{
						RegistryKey root = Registry.LocalMachine;
						RegistryKey key = root.OpenSubKey(OSVersionKey);
						if (key != null)
						{
							// An absent CSDVersion gives null, so Trim throws and the catch caches
							// "Unknown".
							string s = (string)key.GetValue("CSDVersion");
							key.Close();
							fOperatingSystemCSD = s.Trim();
						}
					}
					catch (Exception)
					{
						fOperatingSystemCSD = "Unknown";
					}
				}
				return fOperatingSystemCSD;
			}
		}

		public string OperatingSystemID
		{
			get
			{
				try
				{
					// The field is set to "Unknown" before querying, so an empty instance list or
					// instances without a serial leave that value cached; only the first non-null
					// SerialNumber is used.
					if (fOperatingSystemID == null)
					{
						fOperatingSystemID = "Unknown";
						using (var mc = new ManagementClass("Win32_OperatingSystem"))
						using (ManagementObjectCollection moc = mc.GetInstances())
						{
							foreach (ManagementObject mo in moc)
							{
								object val = mo.Properties["SerialNumber"].Value;
								if (val != null)
								{
									fOperatingSystemID = val.ToString();
									break;
								}
							}
						}
					}
				}
				catch (Exception)
				{
					fOperatingSystemID = "Unknown";
				}
				return fOperatingSystemID;
			}
		}

		public string InternetExplorerVersion
		{
			get
			{
				// Same open, read, trim and cache pattern on the Internet Explorer key; an absent
				// key leaves null, so the lookup repeats on the next get.
				if (fInternetExplorerVersion == null)
				{
					try
					{
						RegistryKey root = Registry.LocalMachine;
						RegistryKey key = root.OpenSubKey(IEVersionKey);
						if (key != null)
						{
							string s = (string)key.GetValue("Version");
							key.Close();
							fInternetExplorerVersion = s.Trim();
						}
					}
					catch (Exception)
					{
						fInternetExplorerVersion = "Unknown";
					}
				}
				return fInternetExplorerVersion;
			}
		}


		public string ProcessorType
		{
			get
			{
				if (fProcessorType == null)
				{
					try
					{
						// Fills the shared fSysInfo that ProcessorCount later reads.
						fSysInfo = new SYSTEM_INFO();
						GetSystemInfo(ref fSysInfo);

						StringBuilder sb = new StringBuilder();
						sb.Append("Architecture ");
						sb.Append(fSysInfo.wProcessorArchitecture);
						sb.Append(", Level ");
						sb.Append(fSysInfo.wProcessorLevel);
						sb.Append(", Model ");
						// Model keeps the high nibble of the low byte in place and Stepping keeps
						// the low nibble: a revision of 0x0A5B prints Model 80 and Stepping 11.
						sb.Append(fSysInfo.wProcessorRevision & 0xF0);
						sb.Append(", Stepping ");
						sb.Append(fSysInfo.wProcessorRevision & 0x0F);
						fProcessorType = sb.ToString();
					}
					catch (Exception)
					{
						fProcessorType = "Unknown";
					}
				}
				return fProcessorType;
			}
		}

		public string ProcessorName
		{
			get
			{
				if (fProcessorName == null)
				{
					try
					{
						RegistryKey root = Registry.LocalMachine;
						RegistryKey key = root.OpenSubKey(CPURegKey);
						if (key != null)
						{
							string s = (string)key.GetValue("ProcessorNameString");
							key.Close();
							fProcessorName = s.Trim();
						}
					}
					catch (Exception)
					{
						fProcessorName = "Unknown";
					}
				}
				return fProcessorName;
			}
		}

		public string ProcessorCount
		{
			get
			{
				if (fProcessorCount == null)
				{
					fProcessorCount = "0";
					// Reading ProcessorType first makes sure GetSystemInfo has run; if it failed,
					// the text is "Unknown", which this case-insensitive compare matches, and the
					// count stays "0".
					if (!ProcessorType.Equals("unknown", StringComparison.OrdinalIgnoreCase))
					{
						fProcessorCount = fSysInfo.dwNumberOfProcessors.ToString();
					}
				}
				return fProcessorCount;
			}
		}

		public string TotalPhysicalMemory
		{
			get
			{
				if (fTotalPhysicalMemory == null)
				{
					try
					{
						fMemoryInfo = new MEMORYSTATUS();
						GlobalMemoryStatus(ref fMemoryInfo);

						StringBuilder sb = new StringBuilder();
						// Dividing bytes by 1048576.0 gives mebibytes, so 8589934592 bytes prints
						// "8192.000 MB"; a value under one prints without a leading zero, such as
						// ".500 MB".
						double memSize = (double)(fMemoryInfo.dwTotalPhys / (1024 * 1024.0));
						sb.Append(string.Format("{0:#.000}", memSize));
						sb.Append(" MB");
						fTotalPhysicalMemory = sb.ToString();
					}
					catch (Exception)
					{
						fTotalPhysicalMemory = "Unknown";
					}
				}
				return fTotalPhysicalMemory;
			}
		}

		public StringCollection IPAddresses
		{
			get
			{
				if (fIPAddr == null)
				{
					// Created before the scan, so a failure partway keeps and caches the addresses
					// collected so far and is never retried.
					fIPAddr = new StringCollection();
					try
					{
						ArrayList adapters = GetAdapters();
						foreach (object adapter in adapters)
						{
							IP_ADAPTERINFO_STRUCTURE adapterInfo = (IP_ADAPTERINFO_STRUCTURE)adapter;
							// Only the address held in each adapter record is read; the char array
							// is null-terminated, so the text before the first '\0' is the
							// address, and a missing terminator makes Substring throw into the
							// catch.
							string nullString = new string(adapterInfo.IpAddressList.IpAddress);
							int stringLength = nullString.IndexOf('\0');
							string ipAddress = nullString.Substring(0, stringLength);
							if (ipAddress.Length != 0 &&
								!ipAddress.Equals("0.0.0.0"))
							{
								fIPAddr.Add(ipAddress);
							}
						}
					}
					catch (Exception)
					{
						// ignore
					}
				}
				return fIPAddr;
			}
		}

		public bool HasNetworkIP
		{
			get
			{
				// Evaluated once; after that the value changes only through
				// OnNetworkAvailabilityChanged.
				if (!fNetworkInit)
				{
					try
					{
						// When the OS reports no network, fHasNetwork keeps its default false, but
						// the subscription below is still made.
						if (NetworkInterface.GetIsNetworkAvailable())
						{
							StringCollection ipList = IPAddresses;
							if (ipList.Count == 0)
							{
								fHasNetwork = false;
							}
							else
							{
								foreach (string ip in ipList)
								{
									if (!ip.Equals("127.0.0.1") &&
										!ip.Equals("0.0.0.0"))
									{
										fHasNetwork |= true;
									}
								}
							}
						}

						NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;

						fNetworkInit = true;
					}
					catch (Exception)
					{
						fHasNetwork = false;
					}
				}
				return fHasNetwork;
			}
		}

		/// <summary>
		/// Uses the cached IPAddresses list, which is not rebuilt here. When the network becomes
		/// available, an empty list sets true; otherwise true is set only if a non-loopback address
		/// exists, and the old value stays when none does.
		/// </summary>
		void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			if (e.IsAvailable)
			{
				StringCollection ipList = IPAddresses;
				if (ipList.Count == 0)
				{
					fHasNetwork = true;
					return;
				}
				foreach (string ip in ipList)
				{
					if (!ip.Equals("127.0.0.1") &&
						!ip.Equals("0.0.0.0"))
						fHasNetwork = true;
				}
			}
			else
			{
				fHasNetwork = false;
			}
		}

		public string DefaultMACAddress
		{
			get
			{
				// Not cached: each get calls GetAdapters again, which frees the previous adapter
				// buffer.
				try
				{
					ArrayList adapters = GetAdapters();
					foreach (object adapter in adapters)
					{
						IP_ADAPTERINFO_STRUCTURE adapterInfo = (IP_ADAPTERINFO_STRUCTURE)adapter;
						byte[] macAddr = adapterInfo.Address;
						int macAddrLen = adapterInfo.AddressLength;
						if (adapterInfo.Type == IP_ADAPTERINFO_STRUCTURE.ADAPTER_TYPE.ETHERNET &&
							macAddrLen > 0)
						{
							StringBuilder builder = new StringBuilder(12);
							// Each address byte becomes two uppercase hex digits, so bytes 00 1A
							// 2B 3C 4D 5E give "001A2B3C4D5E".
							for (int i = 0; i < macAddrLen; i++)
							{
								byte macDigit = macAddr[i];
								builder.Append(macDigit.ToString("X2"));
							}
							string macStr = builder.ToString();
							// The first Ethernet address that matches none of these prefixes or
							// exact values is returned; if none qualifies or GetAdapters throws,
							// the result is null.
							if (macStr.Length > 0 &&
								!macStr.StartsWith("000000") &&
								!macStr.StartsWith("020000") &&
								!macStr.StartsWith("44") &&
								!macStr.StartsWith("45") &&
								!(macStr.Equals("00059a3c7800", StringComparison.OrdinalIgnoreCase)) &&
								!(macStr.Equals("00038a000011", StringComparison.OrdinalIgnoreCase)))
							{
								return macStr;
							}
						}
					}
				}
				catch (Exception)
				{
					// ignore
				}
				return null;
			}
		}

		public StringCollection MACAddresses
		{
			get
			{
				// Unlike DefaultMACAddress, this keeps every Ethernet adapter's address without
				// the prefix filter, and it caches the list, even a partial one left by an
				// exception.
				if (fMACAddr == null)
				{
					fMACAddr = new StringCollection();
					try
					{
						ArrayList adapters = GetAdapters();
						foreach (object adapter in adapters)
						{
							IP_ADAPTERINFO_STRUCTURE adapterInfo = (IP_ADAPTERINFO_STRUCTURE)adapter;
							byte[] macAddr = adapterInfo.Address;
							int macAddrLen = adapterInfo.AddressLength;
							if (adapterInfo.Type == IP_ADAPTERINFO_STRUCTURE.ADAPTER_TYPE.ETHERNET &&
								macAddrLen > 0)
							{
								StringBuilder builder = new StringBuilder(12);
								for (int i = 0; i < macAddrLen; i++)
								{
									byte macDigit = macAddr[i];
									builder.Append(macDigit.ToString("X2"));
								}
								if (builder.Length > 0)
								{
									fMACAddr.Add(builder.ToString());
								}
							}
						}
					}
					catch (Exception)
					{
						// ignore
					}
				}
				return fMACAddr;
			}
		}

		public StringCollection DiskSerialNumbers
		{
			get
			{
				if (fDiskSerialNumbers == null)
				{
					fDiskSerialNumbers = new StringCollection();
					try
					{
						// Retrieve all logical disk drives
						using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk where DriveType=3"))
						{
							// A volume without a serial adds null here; SeedCandidates skips blank
							// entries, so the collection can hold them.
							foreach (ManagementObject mgtobj in searcher.Get())
							{
								fDiskSerialNumbers.Add((string)mgtobj["VolumeSerialNumber"]);
							}
						}
					}
					catch (Exception)
					{
						// ignore
					}
				}
				return fDiskSerialNumbers;
			}
		}

		public string PrimarySeed
		{
			get
			{
				// Once the first candidate is cached here, later Reset calls do not change it.
				if (String.IsNullOrEmpty(fPrimarySeed))
				{
					StringCollection seedCandidates = SeedCandidates;
					if (seedCandidates.Count == 0)
					{
						return String.Empty;
					}
					fPrimarySeed = seedCandidates[0];
				}
				return fPrimarySeed;
			}
		}

		/// <summary>
		/// True when the chosen seed contains the DeviceID disk serial or OSID text, which holds
		/// for the first two candidate forms because both include OSID.
		/// </summary>
		public bool PrimarySeedIsStrong => PrimarySeed.Contains(fDeviceId.PrimaryDiskSN) || PrimarySeed.Contains(fDeviceId.OSID);

		public string PrimaryDiskSN => fDeviceId.PrimaryDiskSN;

		public string OSID => fDeviceId.OSID;

		public StringCollection SeedCandidates
		{
			get
			{
				// Built once, and order matters because PrimarySeed takes element 0: disk serial
				// plus OSID, then OS serial plus OSID, then OS serial with each volume serial,
				// then OS serial twice, then OS serial with an empty tail.
				if (fSeedCandidates == null)
				{
					fSeedCandidates = new StringCollection();
					// OperatingSystemID yields "Unknown" on failure, so the last two entries are
					// added even when every lookup fails.
					String oSGuid = OperatingSystemID;

					// We've never seen a laptop without a drive serial number...best seed bet!
					if (!String.IsNullOrWhiteSpace(fDeviceId.PrimaryDiskSN) && !String.IsNullOrWhiteSpace(fDeviceId.OSID))
					{
						fSeedCandidates.Add(fDeviceId.PrimaryDiskSN + "|" + fDeviceId.OSID);
					}

					if (!String.IsNullOrWhiteSpace(oSGuid) && !String.IsNullOrWhiteSpace(fDeviceId.OSID))
					{
						fSeedCandidates.Add(oSGuid + "|" + fDeviceId.OSID);
					}

					// Let's just enumerate the serial numbers

					StringCollection dsnColl = DiskSerialNumbers;
					foreach (String dsn in dsnColl)
					{
						if (!String.IsNullOrWhiteSpace(dsn))
						{
							String tmpItem = oSGuid + "|" + dsn;
							fSeedCandidates.Add(tmpItem);
						}
					}

					// We are so screwed...
					fSeedCandidates.Add(oSGuid + "|" + oSGuid);

					// Lord help us all!
					fSeedCandidates.Add(oSGuid + "|");
				}
				return fSeedCandidates;
			}
		}

		public string DefaultMachineCode
		{
			get
			{
				// Sources are tried in order, and the suffix letter records which one produced the
				// hash: D for disk serial, M for MAC address, O for a strong primary seed, G for a
				// new random GUID. The result is cached, so the GUID case stays stable only for
				// the life of this process.
				if (fDefaultMachineCode == null)
				{
					// First, check if PrimaryDiskSN exists.
					if (!string.IsNullOrWhiteSpace(fDeviceId.PrimaryDiskSN))
					{
						fDefaultMachineCode = WCryptoUtil.GetSha1Hash(fDeviceId.PrimaryDiskSN) + "D";
					}

					// If it is not exist, get MACAddress
					if (string.IsNullOrWhiteSpace(fDefaultMachineCode))
					{
						string macAdress = DefaultMACAddress;
						if (!string.IsNullOrWhiteSpace(macAdress))
						{
							fDefaultMachineCode = WCryptoUtil.GetSha1Hash(macAdress) + "M";
						}
					}

					// If MacAddress is not exist, use the primary seed when it is strong.
					if (string.IsNullOrWhiteSpace(fDefaultMachineCode) && PrimarySeedIsStrong)
					{
						fDefaultMachineCode = WCryptoUtil.GetSha1Hash(PrimarySeed) + "O";
					}

					// If that is also unavailable, generate GUID
					if (string.IsNullOrWhiteSpace(fDefaultMachineCode))
					{
						fDefaultMachineCode = WCryptoUtil.GetSha1Hash(Guid.NewGuid().ToString()) + "G";
					}
				}
				return fDefaultMachineCode;
			}
		}

		[CLSCompliant(false)]
		public UInt64 GetDiskFreeSpace(string inFolderName)
		{
			try
			{
				// Only IOException and DllNotFoundException become UInt64.MaxValue; any other
				// exception reaches the caller.
				return Win32Func.GetDiskFreeSpace(inFolderName).ulTotalNumberOfFreeBytes;
			}
			catch (System.IO.IOException)
			{
				// Unknown...we'll be greater than any disk quota
				return UInt64.MaxValue;
			}
			catch (System.DllNotFoundException)
			{
				// Unknown...we'll be greater than any disk quota
				return UInt64.MaxValue;
			}
		}

		public string GetDiskFreeSpaceString(string inFolderName)
		{
			UInt64 nBytesAvail = GetDiskFreeSpace(inFolderName);
			// MaxValue is the value GetDiskFreeSpace returns for its caught failures.
			if (nBytesAvail == UInt64.MaxValue)
			{
				return "Unknown";
			}

			return FormatSizeString(nBytesAvail);
		}

		private static string FormatSizeString(UInt64 size)
		{
			const uint k_kilo = 1024;
			const uint k_meg = (1024 * 1024);
			const uint k_giga = (1024 * 1024 * 1024);

			string returnStr;
			float fSize;
			// Picks the largest unit the size reaches and formats it with the current culture's N
			// format; under en-US, 5368709120 bytes prints "5.00 GB" and 1536 bytes prints "1.50
			// KB".
			if (size < k_meg)
			{
				fSize = (float)((double)size / k_kilo);
				returnStr = String.Format("{0:N} KB", fSize);
			}
			else if (size < k_giga)
			{
				fSize = (float)((double)size / k_meg);
				returnStr = String.Format("{0:N} MB", fSize);
			}
			else
			{
				fSize = (float)((double)size / k_giga);
				returnStr = String.Format("{0:N} GB", fSize);
			}
			return returnStr;
		}


		public ArrayList GetAdapters()
		{
			// Frees the block from the previous call first; adapters returned earlier were copied
			// out by PtrToStructure.
			if (fAdaptersBuffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(fAdaptersBuffer);
				fAdaptersBuffer = IntPtr.Zero;
			}

			ArrayList arrList = new ArrayList();
			// The starting size is one record; the first call with a null buffer overwrites it
			// with the size needed for the whole list.
			Int64 bufferSize = Marshal.SizeOf(typeof(IP_ADAPTERINFO_STRUCTURE));

			int result = GetAdaptersInfo(new IntPtr(0), ref bufferSize);
			if (result != 111)
			{ // buffer overflow, expected
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Error retrieving buffer size");
			}

			fAdaptersBuffer = Marshal.AllocHGlobal((Int32)bufferSize);
			result = GetAdaptersInfo(fAdaptersBuffer, ref bufferSize);
			if (result != 0) // 0 - no error
			{
				throw new Win32Exception(Marshal.GetLastWin32Error(), "Error getting adapter info");
			}
			// Records form a linked list through Next; each is copied into a managed struct, and
			// the walk ends at a zero pointer, so a successful call returns at least one element.
			IP_ADAPTERINFO_STRUCTURE adapterInfo = (IP_ADAPTERINFO_STRUCTURE)
				Marshal.PtrToStructure(fAdaptersBuffer, typeof(IP_ADAPTERINFO_STRUCTURE));
			arrList.Add(adapterInfo);
			while (adapterInfo.Next != 0)
			{
				IntPtr pAdapter = new IntPtr((int)adapterInfo.Next);
				adapterInfo = (IP_ADAPTERINFO_STRUCTURE)Marshal.PtrToStructure(pAdapter, typeof(IP_ADAPTERINFO_STRUCTURE));
				arrList.Add(adapterInfo);
			}
			return arrList;
		}
	}
}
