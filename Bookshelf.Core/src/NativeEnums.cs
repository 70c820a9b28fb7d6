/*
 * Win32 constant values collected into typed enums, so interop calls can pass named values instead
 * of raw numbers. Each value matches the Win32 constant of the same name. Enums marked Flags hold
 * bits that may be combined with OR. The others list single choices or special values. No enum
 * here depends on another.
 */
using System;

namespace Bookshelf.Core {
	public enum AlphaFlags : byte {
		AC_SRC_OVER = 0x0,
		AC_SRC_ALPHA = 0x1
	}

	[Flags]
	public enum FormatMessageFlags : int {
		FORMAT_MESSAGE_FROM_SYSTEM = 0x1000
	}

	public enum FlashFlags : int {
		FLASHW_STOP = 0,
		FLASHW_CAPTION = 0x00000001,
		FLASHW_TRAY = 0x00000002,
		/// <summary>
		/// FLASHW_ALL is CAPTION | TRAY, that is 0x1 | 0x2 = 0x3.
		/// </summary>
		FLASHW_ALL = 0x00000003,
		FLASHW_TIMER = 0x00000004,
		/// <summary>
		/// 0xC is the TIMER bit 0x4 plus 0x8, so flashing continues until the window comes to the
		/// foreground.
		/// </summary>
		FLASHW_TIMERNOFG = 0x0000000C,
	}

	[CLSCompliant(false)]
	[Flags]
	public enum IconFlags : uint {
		SHGFI_ICON = 0x000000100,
		/// <summary>
		/// SHGFI_LARGEICON is zero, so it is what you get whenever SHGFI_SMALLICON is not set. A
		/// bit test such as HasFlag(SHGFI_LARGEICON) is always true.
		/// </summary>
		SHGFI_LARGEICON = 0x000000000,
		SHGFI_SMALLICON = 0x000000001,
		SHGFI_LINKOVERLAY = 0x000008000,
		SHGFI_OPENICON = 0x000000002,
		SHGFI_USEFILEATTRIBUTES = 0x000000010
	}

	public enum InternetCheckConnectionFlags : int {
		FLAG_ICC_FORCE_CONNECTION = 0x1
	}

	public enum GetClassLongFlag : int {
		/// <summary>
		/// GetClassLong indexes are negative offsets that select a class field, so the value stays
		/// signed.
		/// </summary>
		GCL_STYLE = -26
	}

	[CLSCompliant(false)]
	[Flags]
	public enum KBDLLHOOKSTRUCTFlags : uint {
		LLKHF_EXTENDED = 0x01,
		LLKHF_INJECTED = 0x10,
		LLKHF_ALTDOWN = 0x20,
		LLKHF_UP = 0x80,
	}

	[CLSCompliant(false)]
	public enum MouseEventFlags : uint {
		TME_HOVER = 0x00000001,
		TME_LEAVE = 0x00000002,
		TME_NONCLIENT = 0x00000010,
		TME_QUERY = 0x40000000,
		TME_CANCEL = 0x80000000,
		/// <summary>
		/// HOVER_DEFAULT is a hover time, not a bit. It is stored in the same enum, and cast
		/// unchecked to int it becomes -1.
		/// </summary>
		HOVER_DEFAULT = 0xFFFFFFFF
	}

	public enum ScrollMask : int {
		SIF_RANGE = 0x1,
		SIF_PAGE = 0x2,
		SIF_POS = 0x4,
		SIF_DISABLENOSCROLL = 0x8,
		SIF_TRACKPOS = 0x10,
		/// <summary>
		/// SIF_ALL is 0x1 | 0x2 | 0x4 | 0x10 = 0x17. It leaves out SIF_DISABLENOSCROLL, which must
		/// be ORed in separately.
		/// </summary>
		SIF_ALL = (SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS)
	}

	public enum SetWindowPosZOrder : int {
		HWND_TOP = 0,
		HWND_BOTTOM = 1,
		/// <summary>
		/// These negative values stand for special window handles and are passed in place of a real
		/// hwnd.
		/// </summary>
		HWND_TOPMOST = -1,
		HWND_NOTOPMOST = -2,
		HWND_MESSAGE = -3
	}

	public enum SysCommand : int {
		SC_RESTORE = 0xF120,
		SC_CLOSE = 0xF060,
		SC_MAXIMIZE = 0xF030,
		SC_MINIMIZE = 0xF020,
		SC_CONTEXTHELP = 0xF180
	}

	[CLSCompliant(false)]
	public enum FileFlags : uint {
		FILE_ATTRIBUTE_DIRECTORY = 0x10,
		FILE_ATTRIBUTE_NORMAL = 0x80,
	}


	public enum UpdateLayeredWindowsFlags : int {
		ULW_COLORKEY = 0x00000001,
		ULW_ALPHA = 0x00000002,
		ULW_OPAQUE = 0x00000004,
	}
}
