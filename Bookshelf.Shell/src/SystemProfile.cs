using System.Collections.Specialized;

namespace Bookshelf.Shell
{
	/// <summary>The static face of SystemProfileImp.Instance.</summary>
	public static class SystemProfile
	{
		public static bool HasNetworkIP => SystemProfileImp.Instance.HasNetworkIP;
		public static string DefaultMachineCode => SystemProfileImp.Instance.DefaultMachineCode;
		public static StringCollection MACAddresses => SystemProfileImp.Instance.MACAddresses;
		public static string MachineName => SystemProfileImp.Instance.MachineName;
		public static string OSID => SystemProfileImp.Instance.OSID;
		public static string OperatingSystemID => SystemProfileImp.Instance.OperatingSystemID;
		public static string OperatingSystemInfo => SystemProfileImp.Instance.OperatingSystemInfo;
		public static string OperatingSystemName => SystemProfileImp.Instance.OperatingSystemName;
		public static string PrimaryDiskSN => SystemProfileImp.Instance.PrimaryDiskSN;
		public static string PrimarySeed => SystemProfileImp.Instance.PrimarySeed;
		public static StringCollection SeedCandidates => SystemProfileImp.Instance.SeedCandidates;
		public static string InternetExplorerVersion => SystemProfileImp.Instance.InternetExplorerVersion;
	}
}
