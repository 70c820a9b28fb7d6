/*
 * Structs that mirror Win32 data layouts for interop calls. Fields follow the native order with
 * sequential layout, so reordering or retyping a field changes what native code reads.
 */
using System;

namespace Bookshelf.Core {
	public struct COPYDATASTRUCT {
		public System.IntPtr dwData;
		/// <summary>
		/// cbData is the byte count of the block at lpData. dwData is a separate value that is
		/// passed along as is.
		/// </summary>
		public int cbData;
		public System.IntPtr lpData;
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
	public struct FLASHWINFO {
		/// <summary>
		/// cbSize must hold the struct's own size, for example Marshal.SizeOf(typeof(FLASHWINFO)),
		/// before the struct is passed.
		/// </summary>
		public int cbSize;
		public IntPtr hwnd;
		public int dwFlags;
		public int uCount;
		public int dwTimeout;
	}

	public struct GDISTARTUPINPUT {
		public int GdiplusVersion;
		public System.IntPtr DebugEventCallback;
		/// <summary>
		/// By default, bool fields marshal as 4-byte Win32 BOOL values.
		/// </summary>
		public bool SuppressBackgroundThread;
		public bool SuppressExternalCodecs;
	}

	public struct GDISTARTUPOUTPUT {
		public System.IntPtr hook;
		public System.IntPtr unhook;
	}

	[System.CLSCompliant(false)]
	public struct MSLLHOOKSTRUCT {
		public POINT pt;
		public int mouseData;
		public int flags;
		public int time;
		public UIntPtr dwExtraInfo;
	}

	public struct MARGINS {
		public int cxLeftWidth;
		public int cxRightWidth;
		public int cyTopHeight;
		public int cyBottomHeight;
	}
	public struct POINT {
		public int X;
		public int Y;
	}

	public struct SIZE {
		public int Width;
		public int Height;
	}


	[CLSCompliant(false)]
	public struct TRACKMOUSEEVENT {
		public int cbSize;
		/// <summary>
		/// dwFlags takes MouseEventFlags values cast to uint, for example TME_HOVER | TME_LEAVE =
		/// 0x3.
		/// </summary>
		public uint dwFlags;
		public int dwHoverTime;
		public int hwndTrack;
	}

	[CLSCompliant(false)]
	public struct DISKINFO {
		/// <summary>
		/// All three are byte counts, held as ulong because disk sizes pass the 4 GB limit of a
		/// uint.
		/// </summary>
		public ulong ulFreeBytesAvailable;
		public ulong ulTotalNumberOfBytes;
		public ulong ulTotalNumberOfFreeBytes;
	}
}
