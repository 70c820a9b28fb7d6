using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Bookshelf.Core {
	public static class Win32Func {
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

		/// <summary>The space of the disk that holds the folder (a folder or a drive root, also \\server\share).</summary>
		/// <exception cref="IOException">the disk cannot be asked</exception>
		public static DISKINFO GetDiskFreeSpace(string folder) {
			DISKINFO info;
			try {
				if (!GetDiskFreeSpaceEx(folder, out info.ulFreeBytesAvailable, out info.ulTotalNumberOfBytes, out info.ulTotalNumberOfFreeBytes)) {
					throw new IOException(folder + ": " + new Win32Exception(Marshal.GetLastWin32Error()).Message);
				}
			} catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) {
				// not on Windows: ask the drive that holds the folder
				var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder)));
				info.ulFreeBytesAvailable = (ulong)drive.AvailableFreeSpace;
				info.ulTotalNumberOfBytes = (ulong)drive.TotalSize;
				info.ulTotalNumberOfFreeBytes = (ulong)drive.TotalFreeSpace;
			}
			return info;
		}
	}
}
