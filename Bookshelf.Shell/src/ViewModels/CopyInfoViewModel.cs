/*
 * Drives a copy-from-disc screen: it scans a selected optical or removable-disk library folder for
 * content, then starts and tracks the copy. SetCategory records the source folder and calls
 * LoadData, which starts a FetchLibraryCopyData task. When that task ends, OnLibraryDataAvailiable
 * fills Message and Summary and offers an install command only when space and files allow.
 * CopyExecute hands the copy list to the shared CopyFileController, whose progress and end events
 * then feed UpdateCopyStatus. fReload and fSrcLibraryFolder decide whether a repeated selection
 * rescans.
 */
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Tasks;
using Caliburn.Micro;
using System;
using System.Collections;
using System.Windows.Input;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
	#region CopyInfoViewModel

	public class CopyInfoViewModel : PropertyChangedBase,
		IHandle<DefaultContentFolderChangedEvent>,
		IHandle<DeviceEvent>,
		IHandle<CopyFileEvent>,
		IHandle<CopyFileProgressEvent>
	{
		#region Members

		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private readonly IBrand fBrand;
		private readonly CopyFileController fCopyFile;
		private readonly WAssetManager fAssetManager;
		private readonly WViewerPrefs fPrefs;

		/// <summary>
		/// The current scan task; null when none has started or after Cancel. LoadData detaches the
		/// handler of a task it replaces, so results from a replaced task are not delivered here.
		/// </summary>
		private FetchLibraryCopyData fFetchData;
		private string fSrcLibraryFolder;
		/// <summary>
		/// True when the next SetCategory must rescan even for an unchanged folder. Reset and a
		/// failed scan set it; LoadData clears it when a scan starts.
		/// </summary>
		private bool fReload;

		private string fVolumeLabel;
		private string fMessage;
		private string fSummary;
		private RelayCommand fActionCommand;
		private string fActionText;
		private bool fIsBusy;
		private bool fProgressIndeterminate;
		private float fProgress;

		#endregion

		#region Construction

		public CopyInfoViewModel(ILogEx log, IEventAggregator eventAggregator, IBrand brand, CopyFileController copyFile,
			WAssetManager assetManager, WViewerPrefs prefs)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fBrand = brand;
			fCopyFile = copyFile;
			fAssetManager = assetManager;
			fPrefs = prefs;

			fEventAggregator.Subscribe(this);
			Reset();

			fReload = true;
			// An empty source makes LoadData do nothing until SetCategory supplies a path.
			// Handle(DeviceEvent) calls StartsWith on this field, so it must not be null.
			fSrcLibraryFolder = string.Empty;
		}
		#endregion

		#region Properties

		public string VolumeLabel
		{
			get { return fVolumeLabel; }
			private set
			{
				fVolumeLabel = value;
				NotifyOfPropertyChange(() => VolumeLabel);
			}
		}
		//----------------------------------
		public string Message
		{
			get { return fMessage; }
			private set
			{
				fMessage = value;
				NotifyOfPropertyChange(() => Message);
			}
		}
		//----------------------------------
		public string Summary
		{
			get { return fSummary; }
			private set
			{
				fSummary = value;
				NotifyOfPropertyChange(() => Summary);
			}
		}
		//----------------------------------
		public ICommand ActionCommand
		{
			get { return fActionCommand; }
			private set
			{
				// A command that is not a RelayCommand is stored as null, which also makes
				// HasAction false.
				fActionCommand = value as RelayCommand;
				NotifyOfPropertyChange(() => ActionCommand);
				// HasAction is computed from the command field, so it has to be raised together
				// with ActionCommand.
				NotifyOfPropertyChange(() => HasAction);	// tell UI
			}
		}
		//----------------------------------
		public bool HasAction
		{
			get { return fActionCommand != null; }
		}
		//----------------------------------
		public string ActionText
		{
			get { return fActionText; }
			private set
			{
				fActionText = value;
				NotifyOfPropertyChange(() => ActionText);
			}
		}
		//----------------------------------
		public bool IsBusy
		{
			get { return fIsBusy; }
			private set
			{
				if (value == fIsBusy)
					return;
				fIsBusy = value;
				NotifyOfPropertyChange(() => IsBusy);
			}
		}
		//----------------------------------
		public bool ProgressIndeterminate
		{
			get { return fProgressIndeterminate; }
			private set
			{
				if (value != fProgressIndeterminate)
				{
					fProgressIndeterminate = value;
					NotifyOfPropertyChange(() => ProgressIndeterminate);
				}
			}
		}
		//----------------------------------
		public float ProgressValue
		{
			get { return fProgress; }
			private set
			{
				if (value != fProgress)
				{
					fProgress = value;
					NotifyOfPropertyChange(() => ProgressValue);
				}
			}
		}

		#endregion

		#region Methods

		public bool SetCategory(ArrayList categories)
		{
			try
			{
				// Only a single selected item is accepted. Null, empty or multiple selections
				// return false without touching any state.
				if (categories == null || categories.Count != 1)
					return false;

				WNavTreeItem item = categories[0] as WNavTreeItem;
				if (item == null || (!item.IsOpticalDriveCategory && !item.IsRemovableDiskCategory))
					return false;

				// every time view is displayed it may have been change so refresh files
				if (!item.FolderPath.Equals(fSrcLibraryFolder) || fReload)
				{
					fSrcLibraryFolder = item.FolderPath;
					VolumeLabel = item.Title;
					LoadData();
				}
			}
			catch (Exception)
			{
				// Any exception, including one from a null FolderPath, shows the load error with
				// the current source folder. It then clears the source, so later LoadData calls do
				// nothing until a new selection.
				Message = string.Format(Properties.Resources.LoadDiscError, fBrand.BrandName, fSrcLibraryFolder);
				fSrcLibraryFolder = string.Empty;
				VolumeLabel = string.Empty;
				return false;
			}

			return true;

		}
		//----------------------------------
		private void OnLibraryDataAvailiable(object sender, AsyncTaskEndEventArgs e)
		{
			// A cancelled task is ignored, and so is a result that arrives after Cancel has
			// cleared fFetchData.
			if (fFetchData == null || e.Cancelled) return;

			// On failure the error is logged and the action is removed. fReload is set so the next
			// SetCategory retries, even for the same folder.
			if (e.Error != null)
			{
				fLog.Error(e.Error);
				Message = string.Format(Properties.Resources.LoadDiscError, fBrand.BrandName, fSrcLibraryFolder);
				Summary = string.Empty;
				IsBusy = false;
				ProgressIndeterminate = false;
				ActionCommand = null;
				fReload = true;
				return;
			}

			Message = fFetchData.LibraryInfoText;
			Summary = fFetchData.LocalDiskText;
			IsBusy = false;
			ProgressIndeterminate = false;
			// Install is offered only when free space strictly exceeds the total size and the copy
			// list is not empty. For example, 500 bytes free for 500 bytes of files falls to the
			// else branch.
			if (fFetchData.FreeBytesAvailiable > fFetchData.TotalFileSize && fFetchData.CopyList.Count > 0)
			{
				ActionText = Properties.Resources.InstallContent;
				ActionCommand = new RelayCommand(param => CopyExecute());
			}
			else
			{
				ActionCommand = null;
				Message = Properties.Resources.CopyStatus3;
				Summary = string.Empty;
			}
		}
		//------------------------------------------------------
		public void Handle(DefaultContentFolderChangedEvent message)
		{
			// A content-folder change abandons any running scan, resets the display and rescans
			// the same source folder.
			Cancel();
			LoadData();
		}
		//------------------------------------------------------
		public void Handle(DeviceEvent e)
		{
			// Only removal events matter. The scan is cancelled when the source folder lies on the
			// removed drive, matched by path prefix.
			if (e.Kind != DeviceEventKind.MediaRemoved && e.Kind != DeviceEventKind.RemoveableDiskRemoved) return;
			if (fSrcLibraryFolder.StartsWith(e.Drive))
				Cancel();
		}
		//------------------------------------------------------
		public void Handle(CopyFileProgressEvent e)
		{
			// e.Progress is passed on as the done fraction of the current file, or 0 when Max is
			// not positive.
			UpdateCopyStatus((e.Max > 0) ? e.Progress : 0);
		}
		//------------------------------------------------------
		public void Handle(CopyFileEvent e)
		{
			// Only the Ended state triggers an update, and it counts no partial progress.
			if (e.CopyState == CopyFileState.Ended)
				UpdateCopyStatus(0);
		}
		//------------------------------------------------------
		private void LoadData()
		{
			if (fSrcLibraryFolder.Equals(string.Empty)) return;
			// Cleared before the scan starts, so that only a failure or Reset asks for another
			// scan.
			fReload = false;

			if (fFetchData != null)
			{
				// The old task's handler is removed first, so its late completion cannot overwrite
				// the new scan's results.
				fFetchData.AsyncTaskEnd -= OnLibraryDataAvailiable;
				if (fFetchData.Busy)
					fFetchData.CancelAsyncTask();

				fFetchData = null;
			}

			Message = Properties.Resources.CheckingFiles;
			ProgressIndeterminate = true;
			IsBusy = true;
			fFetchData = new FetchLibraryCopyData(fPrefs, fAssetManager, fSrcLibraryFolder);
			fFetchData.AsyncTaskEnd += OnLibraryDataAvailiable;
			// The handler is attached before Start, so a quick completion is not missed.
			fFetchData.Start();
		}
		//------------------------------------------------------
		private void Cancel()
		{
			if (fFetchData != null)
			{
				if (fFetchData.Busy)
				{
					// A finished task keeps its handler, but with fFetchData cleared
					// OnLibraryDataAvailiable ignores it.
					fFetchData.AsyncTaskEnd -= OnLibraryDataAvailiable;
					fFetchData.CancelAsyncTask();
				}
				fFetchData = null;
			}
			Reset();
		}
		//------------------------------------------------------
		private void Reset()
		{
			Message = string.Empty;
			Summary = string.Empty;
			IsBusy = false;
			ProgressIndeterminate = false;
			ActionText = Properties.Resources.Cancel;
			// The command can run only while CanCancel reports a busy scan or copy.
			ActionCommand = new RelayCommand(
				param => CancelExecute(),
				param => CanCancel());
			fReload = true;
		}
		//------------------------------------------------------
		private void UpdateCopyStatus(float inProgress)
		{
			// Progress bar
			int remaining = fCopyFile.Remaining;
			int total = fCopyFile.Count;
			if (total > 0 && remaining > 0)
			{
				// Completed files plus the fraction of the current one, divided by the total. The
				// int difference is promoted to float, so this is not integer division. With 10
				// files, 4 remaining and 0.5 of the current file done: (10 - 4 + 0.5) / 10 = 0.65.
				float val = (total - remaining + inProgress) / total;
				ProgressValue = val;
			}

			// Message
			if (remaining == 1)
				Message = Properties.Resources.CopyStatus1;
			else if (remaining > 0)
				Message = string.Format(Properties.Resources.CopyStatus2, remaining);
			else
				Message = Properties.Resources.CopyStatus3;

			// When nothing remains, the busy state, action and summary are cleared. ProgressValue
			// keeps its last value.
			if (remaining == 0)
			{
				IsBusy = false;
				ActionCommand = null;
				Summary = string.Empty;
			}
		}
		//------------------------------------------------------
		private void CancelExecute()
		{
			// While a scan runs, only the scan is stopped. Otherwise all copies are cancelled, the
			// display is reset and the source folder is scanned again.
			if (fFetchData != null && fFetchData.Busy)
			{
				Cancel();
				return;
			}
			fCopyFile.CancelAll();
			Reset();
			LoadData();
		}
		//------------------------------------------------------
		private void CopyExecute()
		{
			// Does nothing without a scan task. The copy list comes from the task held in
			// fFetchData.
			if (fFetchData != null)
			{
				ProgressIndeterminate = false;
				ProgressValue = 0.0f;
				IsBusy = true;
				fCopyFile.CopyFiles(fFetchData.CopyList);
				Message = Properties.Resources.InstallingFiles;
				ActionText = Properties.Resources.Cancel;
				ActionCommand = new RelayCommand(
					param => CancelExecute(),
					param => CanCancel());
			}
		}
		//------------------------------------------------------
		private bool CanCancel()
		{
			bool retVal = false;
			// True if either the scan task or the copy controller reports busy.
			if (fFetchData != null && fFetchData.Busy)
				retVal = true;
			if (fCopyFile.Busy)
				retVal = true;
			return retVal;
		}

		//------------------------------------------------------
		public void FreeResources()
		{
			// Only a running scan is ended, waiting up to AsyncTask.Timeout, and any error from
			// ending it is logged rather than thrown. Copies held by fCopyFile are not touched
			// here.
			if (fFetchData != null && fFetchData.Busy)
			{
				fFetchData.AsyncTaskEnd -= OnLibraryDataAvailiable;
				try { fFetchData.EndTask(AsyncTask.Timeout); } catch (Exception e) { fLog.Error(e); };
			}
		}
		#endregion
	}
	#endregion
}
