using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using Bookshelf.Base;
using Bookshelf.Shell.Properties;
using Bookshelf.Core;

namespace Bookshelf.Shell.Tasks
{
	public class FetchLibraryCopyData : AsyncTask
	{
		private readonly WAssetManager fAssetManager;
		private readonly string fDestLibraryFolder;
		private readonly string fSrcLibraryFolder;
		private long fLargestFileSize;

		public FetchLibraryCopyData(WViewerPrefs prefs, WAssetManager assetManager, string inSrcFolder)
		{
			fAssetManager = assetManager;
			TotalFileSize = 0;
			fLargestFileSize = 0;
			FreeBytesAvailiable = 0;
			CopyList = new ArrayList();
			fDestLibraryFolder = prefs.DefaultContentFolderPath + @"\";
			fSrcLibraryFolder = inSrcFolder;
		}

		public long TotalFileSize { get; private set; }
		public long FreeBytesAvailiable { get; private set; }
		public string LibraryInfoText { get; private set; }
		public string LocalDiskText { get; private set; }
		public ArrayList CopyList { get; private set; }

		protected override void ExecuteTask(object sender, DoWorkEventArgs e)
		{
			// can we add the file
			if (!Directory.Exists(fSrcLibraryFolder))
			{
				LibraryInfoText = string.Empty;
				LocalDiskText = string.Format(Resources.LocalFolderDoesNotExist, fSrcLibraryFolder);
				return;
			}

			LoadFolder(fSrcLibraryFolder);
			TotalFileSize += fLargestFileSize;

			// see if its enough space for it
			var destFolder = new WOFileRef(fDestLibraryFolder);
			DISKINFO di = Win32Func.GetDiskFreeSpace(destFolder.RootFolderName);
			FreeBytesAvailiable = (long)di.ulFreeBytesAvailable;
			string total = FormatSizeString(TotalFileSize);
			LibraryInfoText = string.Format(Resources.CopyFileInfo, CopyList.Count, total);
			string free = FormatSizeString(FreeBytesAvailiable);
			LocalDiskText = string.Format(FreeBytesAvailiable > TotalFileSize ? Resources.CopyFileSufficientSpace : Resources.CopyFileInsufficientSpace, destFolder.RootFolderName, free);
		}

		private void LoadFolder(string path)
		{
			if (Cancelled) return;

			var files = Directory.GetFiles(path);
			foreach (var file in files)
			{
				// if its a vbk then we need to check if we have a license for this file.  if we are missing a license 
				// then lets not copy it over.
				var info = new FileInfo(file);
				var cd = new CopyData { SrcFile = file };
				string fileUrl = file.Substring(fSrcLibraryFolder.Length);
				bool addIt = true;
				if (info.Extension.Equals(".vbk"))
				{
					if (fileUrl.IndexOf("/") > 0)
						cd.AssetUrl = "/" + fileUrl.Substring(0, fileUrl.Length - 4);
					else
						cd.AssetUrl = "vbk:" + fileUrl.Substring(0, fileUrl.Length - 4);
					if (!fAssetManager.HaveLicenseFor(cd.AssetUrl))
					{
						addIt = false;
					}
				}
				else
				{
					cd.AssetUrl = fileUrl;
				}
				long fileSize = info.Length;

				// see if it already exists, if it does and its a later date then we have to ignore it
				cd.DestFile = fDestLibraryFolder + file.Substring(fSrcLibraryFolder.Length);
				if (addIt && File.Exists(cd.DestFile))
				{
					var destInfo = new FileInfo(cd.DestFile);
					if (destInfo.CreationTime.CompareTo(info.CreationTime) <= 0)
					{
						long destSize = destInfo.Length;
						if (destSize < fileSize)
						{
							TotalFileSize += (fileSize - destSize);
						}
					}
					else
					{
						addIt = false;
					}
				}
				else
				{
					TotalFileSize += fileSize;
				}

				// add it to our copy list
				if (addIt)
				{
					if (fileSize > fLargestFileSize)
					{
						fLargestFileSize = fileSize;
					}
					CopyList.Add(cd);
				}
			}

			// now load all the child folders if they aren't marked as hidden, we want to ignore
			// any hidden folders since they are the previews folders and we don't care about
			// them...
			var subPaths = Directory.GetDirectories(path);
			foreach (var subPath in subPaths)
			{
				if ((File.GetAttributes(subPath) & FileAttributes.Hidden) != FileAttributes.Hidden)
				{
					LoadFolder(subPath);
				}
			}
		}

		private static string FormatSizeString(long size)
		{
			string ret;
			if (size < 1 << 20)
			{
				double f = size / 1024.0;
				ret = string.Format(Resources.SizeKB, f);
			}
			else if (size < 1 << 30)
			{
				double f = size / (1024.0 * 1024);
				ret = string.Format(Resources.SizeMB, f);
			}
			else
			{
				double f = size / (1024.0 * 1024 * 1024);
				ret = string.Format(Resources.SizeGB, f);
			}
			return ret;
		}
	}
}
