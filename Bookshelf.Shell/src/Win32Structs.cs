using System;
using System.Runtime.InteropServices;

namespace Bookshelf.Shell
{
	/// <summary>kernel32 GetSystemInfo.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SYSTEM_INFO
	{
		public ushort wProcessorArchitecture;
		public ushort wReserved;
		public uint dwPageSize;
		public IntPtr lpMinimumApplicationAddress;
		public IntPtr lpMaximumApplicationAddress;
		public IntPtr dwActiveProcessorMask;
		public uint dwNumberOfProcessors;
		public uint dwProcessorType;
		public uint dwAllocationGranularity;
		public ushort wProcessorLevel;
		public ushort wProcessorRevision;
	}

	/// <summary>kernel32 GlobalMemoryStatus (32-bit process: SIZE_T is 4 bytes).</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MEMORYSTATUS
	{
		public uint dwLength;
		public uint dwMemoryLoad;
		public uint dwTotalPhys;
		public uint dwAvailPhys;
		public uint dwTotalPageFile;
		public uint dwAvailPageFile;
		public uint dwTotalVirtual;
		public uint dwAvailVirtual;
	}

	/// <summary>iphlpapi IP_ADAPTER_INFO up to its IP address list (32-bit process: pointers are 4 bytes).</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct IP_ADAPTERINFO_STRUCTURE
	{
		public enum ADAPTER_TYPE : int
		{
			OTHER = 1,
			ETHERNET = 6,
			TOKENRING = 9,
			FDDI = 15,
			PPP = 23,
			LOOPBACK = 24,
			SLIP = 28
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct IP_ADDR_STRING
		{
			public int Next;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] IpAddress;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] IpMask;
			public int Context;
		}

		public int Next;
		public int ComboIndex;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string AdapterName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
		public string Description;
		public int AddressLength;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] Address;
		public int Index;
		public ADAPTER_TYPE Type;
		public int DhcpEnabled;
		public int CurrentIpAddress;
		public IP_ADDR_STRING IpAddressList;
	}
}
