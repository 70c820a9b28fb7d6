using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Bookshelf.Base;
using Bookshelf.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Tasks
{
	/// <summary>
	/// This class is used to control batch file copying.  This class supports UI binding, and provides access to status info.
	/// It ensures that no two file copy actions can happen at the same time.
	/// </summary>
	public class CopyFileController : IHandle<DeviceEvent>
	{
		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private int fCopyFilePosition = 1;
		private readonly Queue fCopyFileQueue;
		private readonly Dictionary<string, CopyData> fCopyFileMap;
		private readonly Dictionary<string, CopyData> fCopyFileCompletedMap;
		private bool fPaused;
		private AsyncCopyFile fCurrentTask;
		private bool fBusy;

		/// <summary>
		/// Delegate that informs that a asset will be installed.
		/// </summary>
		public event EventHandler<AssetInstallEventArgs> AssetWillBeInstalled;

		/// <summary>
		/// Delegate that informs that asset installation has been completed
		/// </summary>
		public event EventHandler<AssetInstallEventArgs> AssetInstallFinished;

		/// <summary>
		/// Are we current busy. 
		/// </summary>
		public bool Busy
		{
			get { return fBusy; }
			private set
			{
				if (fBusy != value)
				{
					fBusy = value;
					fEventAggregator.Publish(new CopyFileBusyChangedEvent(fBusy));
				}
			}
		}

		/// <summary>
		/// Total number files we are dealing with
		/// </summary>
		public int Count { get; private set; }

		/// <summary>
		/// How many files have we not copied
		/// </summary>
		public int Remaining
		{
			get { return fCopyFileMap.Count; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="log"></param>
		/// <param name="eventAggregator"></param>
		public CopyFileController(ILogEx log, IEventAggregator eventAggregator)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fCopyFileQueue = new Queue(2500, 2.0f);
			fCopyFileMap = new Dictionary<string, CopyData>();
			fCopyFileCompletedMap = new Dictionary<string, CopyData>();
			fEventAggregator.Subscribe(this);
		}

		/// <summary>
		/// Test whether the file at the head of the queue is being copied from the given folder.
		/// </summary>
		/// <param name="inFolder">path to folder</param>
		public bool IsBusy(string inFolder)
		{
			bool busy = false;

			if (fCopyFileQueue.Count > 0)
			{
				var cd = (CopyData)fCopyFileQueue.Peek();
				if (cd.SrcFile.StartsWith(inFolder))
				{
					busy = true;
				}
			}
			return busy;
		}

		/// <summary>
		/// Copy an array of files 
		/// </summary>
		/// <param name="inFileList">list of files</param>
		public void CopyFiles(ArrayList inFileList)
		{
			bool addedOne = false;

			// add them to our queue
			foreach (CopyData cd in inFileList)
			{
				bool canCopy = true;

				// first test the cd to see if we are already copying it or its 
				// previously faulted out
				if (fCopyFileMap.ContainsKey(cd.AssetUrl))
				{
					canCopy = false;
				}

				// if we can copy then add it and bump up the position
				if (canCopy)
				{
					addedOne = true;
					cd.QueuePosition = fCopyFilePosition;
					fCopyFileQueue.Enqueue(cd);
					fCopyFileMap.Add(cd.AssetUrl, cd);
					fCopyFilePosition++;
					Count++;
					fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Added, cd.AssetUrl));
				}
			}

			// if we added one then we might be able to get it going
			if (addedOne) CheckPendingCopyFiles();
		}

		/// <summary>
		/// Copy an asset 
		/// </summary>
		/// <param name="assetUrl">url of asset</param>
		/// <param name="inSrc">path to the source of the copy operation</param>
		/// <param name="inDest">path to the destination of the copy operation</param>
		public void CopyFile(string assetUrl, string inSrc, string inDest)
		{
			bool canCopy = true;

			// first test the cd to see if we are already copying it or its 
			// previously faulted out
			if (fCopyFileMap.ContainsKey(assetUrl))
			{
				canCopy = false;
			}

			// if we can copy then add it and bump up the position
			if (canCopy)
			{
				var cd = new CopyData { AssetUrl = assetUrl, SrcFile = inSrc, DestFile = inDest, QueuePosition = fCopyFilePosition };
				fCopyFileQueue.Enqueue(cd);
				fCopyFileMap.Add(assetUrl, cd);
				fCopyFilePosition++;
				Count++;
				CheckPendingCopyFiles();
				fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Added, cd.AssetUrl));
			}
		}

		/// <summary>
		/// Test to see if the URL is pending and hasn't been copied
		/// </summary>
		/// <param name="url">url to test</param>
		/// <returns>true if the asset is pending install</returns>
		public bool IsPending(string url)
		{
			if (IsCompleted(url) || IsActive(url)) return false;
			return fCopyFileMap.ContainsKey(url);
		}

		/// <summary>
		/// Test to see if the URL is pending or active
		/// </summary>
		/// <param name="url">url to test</param>
		/// <returns>true if the asset is pending or active install</returns>
		public bool IsPendingOrActive(string url)
		{
			if (IsCompleted(url)) return false;
			return fCopyFileMap.ContainsKey(url);
		}

		/// <summary>
		/// Test if the url has been successfully copied.
		/// </summary>
		/// <param name="url">url to test</param>
		/// <returns>if the url has been copied</returns>
		public bool IsCompleted(string url)
		{
			return fCopyFileCompletedMap.ContainsKey(url);
		}

		/// <summary>
		/// Is the url in the process of being copied
		/// </summary>
		/// <param name="url">url to test</param>
		/// <returns>true if its active</returns>
		public bool IsActive(string url)
		{
			if (fCurrentTask == null || !fCurrentTask.Busy) return false;
			return fCurrentTask.CopyData.AssetUrl.Equals(url);
		}

		/// <summary>
		/// Where in the queue of copying will this url be copied
		/// </summary>
		/// <param name="url">url to test</param>
		/// <returns>the number of the queue, -1 if its not in the queue</returns>
		public int QueuePosition(string url)
		{
			if (fCopyFileMap.ContainsKey(url)) return fCopyFileMap[url].QueuePosition;
			return -1;
		}

		/// <summary>
		/// Pause the copying process
		/// </summary>
		public void Pause()
		{
			fPaused = true;
		}

		/// <summary>
		/// Resume the copying process
		/// </summary>
		public void Resume()
		{
			fPaused = false;
			CheckPendingCopyFiles();
		}

		/// <summary>
		/// Cancel all the copying
		/// </summary>
		public void CancelAll()
		{
			CancelAll(false);
		}

		/// <summary>
		/// Cancel this url 
		/// </summary>
		/// <param name="url">url to cancel</param>
		public void Cancel(string url)
		{
			// if there is something to copy
			if (fCopyFileQueue.Count > 0)
			{
				// is it the one we are actually busy with
				if (fCurrentTask != null && fCurrentTask.Busy)
				{
					if (fCurrentTask.CopyData.AssetUrl.Equals(url))
					{
						fCurrentTask.CancelAsyncTask();
						return;
					}
				}
				// remove it from the map, if it exists then it will stop it from being copied when its time comes around
				if (fCopyFileMap.ContainsKey(url))
				{
					fCopyFileMap.Remove(url);
				}
			}
		}

		/// <summary>
		/// App is shutting down so lets terminate everything.
		/// </summary>
		public void OnShutdown()
		{
			CancelAll(true);
		}

		private void CheckPendingCopyFiles()
		{
			// are we paused, if so then bail
			if (fPaused) return;

			// are there any files to copy
			if (fCopyFileQueue.Count > 0)
			{
				var cd = (CopyData)fCopyFileQueue.Peek();
				if (cd != null)
				{
					// if its one we are doing then lets get going if its not pending
					// then it was cancelled so lets pop it
					if (IsPendingOrActive(cd.AssetUrl))
					{
						if (IsPending(cd.AssetUrl))
						{
							StartCopyFile(cd);
							fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Started, cd.AssetUrl));
						}
						else
						{
							return;
						}
					}
					else
					{
						Pop();
						CheckPendingCopyFiles();
					}
				}
			}
			else
			{
				Count = 0;
			}
			Busy = Count > 0;
		}

		private void Pop()
		{
			if (fCopyFileQueue.Count > 0)
			{
				var cd = (CopyData)fCopyFileQueue.Dequeue();
				if (fCopyFileMap.ContainsKey(cd.AssetUrl))
				{
					fCopyFileMap.Remove(cd.AssetUrl);
				}
				else return;

				// update the completed queue
				if (fCopyFileCompletedMap.ContainsKey(cd.AssetUrl))
				{
					fCopyFileCompletedMap[cd.AssetUrl] = cd;
				}
				else
				{
					fCopyFileCompletedMap.Add(cd.AssetUrl, cd);
				}
			}
		}

		private void StartCopyFile(CopyData cd)
		{
			// add the temp extension to the destination file
			cd.DestFile = cd.DestFile + ".tmp";
			fCurrentTask = new AsyncCopyFile(cd);
			fCurrentTask.AsyncTaskStart += OnCopyFileStart;
			fCurrentTask.AsyncTaskProgress += OnCopyFileProgress;
			fCurrentTask.AsyncTaskEnd += OnCopyFileDone;
			fCurrentTask.Start();
		}

		private void OnCopyFileStart(object sender, EventArgs e)
		{
			var task = sender as AsyncCopyFile;
			if (task != null)
			{
				fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Started, task.CopyData.AssetUrl));
			}
		}

		private void OnCopyFileProgress(object sender, AsyncTaskProgressEventArgs e)
		{
			var task = sender as AsyncCopyFile;
			if (task != null)
			{
				fEventAggregator.Publish(new CopyFileProgressEvent(task.CopyData.AssetUrl, e.State.Max, e.State.Pos));
			}
		}

		private void NotifyError(AsyncCopyFile acf, Exception ex)
		{
			// remove the temp copy if it made it that far
			if (File.Exists(acf.CopyData.DestFile))
			{
				try
				{
					File.Delete(acf.CopyData.DestFile);
				}
				catch (Exception exi)
				{
					fLog.Warn("Unable to remove temp file '{0}'", acf.CopyData.DestFile);
					fLog.Error(exi);
				}
			}

			// notify for now
			fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Failed, acf.CopyData.AssetUrl, ex.Message));
		}

		private void NotifySuccess(AsyncCopyFile acf)
		{
			// fetch the destination file from the acf
			string url = acf.CopyData.AssetUrl;
			string srcFileName = acf.CopyData.DestFile;
			string destFileName = srcFileName.Substring(0, srcFileName.Length - 4);
			var fileRef = new WOFileRef(destFileName);

			try
			{
				// fire the event saying we are about to move the file
				if (AssetWillBeInstalled != null) AssetWillBeInstalled(this, new AssetInstallEventArgs(url, fileRef));

				// if the file exists then blow it away
				if (File.Exists(destFileName))
				{
					if ((File.GetAttributes(destFileName) & FileAttributes.Normal) != FileAttributes.Normal)
					{
						File.SetAttributes(destFileName, FileAttributes.Normal);
					}
					File.Delete(destFileName);
				}

				// move it to the file
				File.Move(srcFileName, destFileName);

				// notify the install has finished
				if (AssetInstallFinished != null)
					AssetInstallFinished(this, new AssetInstallEventArgs(url, fileRef));

				// publish the event
				fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Success, url));
			}
			catch (Exception ex)
			{
				fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Failed, url, ex.Message));
			}
		}

		private void OnCopyFileDone(object sender, AsyncTaskEndEventArgs e)
		{
			var task = sender as AsyncCopyFile;
			if (task != null)
			{
				// if the file was cancelled then tell about it
				if (e.Cancelled)
				{
					fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Canceled, task.CopyData.AssetUrl));
				}
					// if the file faulted then tell about it and remove the temp file 
				else if (e.Error != null)
				{
					NotifyError(task, e.Error);
				}
				else
				{
					NotifySuccess(task);
				}
			}

			// pop the top one because we are done with it
			Pop();
			if (task != null && (e.Cancelled || e.Error != null))
				fCopyFileCompletedMap.Remove(task.CopyData.AssetUrl);

			// notify we've done
			if (task != null)
				fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Ended, task.CopyData.AssetUrl));

			// go again
			CheckPendingCopyFiles();
		}

		private void CancelAll(bool waitForCallComplete)
		{
			if (fCopyFileQueue.Count > 0)
			{
				fCopyFileQueue.Clear();
				fCopyFileMap.Clear();
				fCopyFileCompletedMap.Clear();
				Count = 0;

				if (fCurrentTask != null)
				{
					fCurrentTask.CancelAsyncTask();
					if (waitForCallComplete)
					{
						fCurrentTask.WaitForCallComplete(2000);
					}
				}
				fEventAggregator.Publish(new CopyFileEvent(CopyFileState.Canceled, string.Empty));
			}
		}

		/// <summary>
		/// Handled DeviceEvent messages.
		/// </summary>
		public void Handle(DeviceEvent e)
		{
			if (e.Kind == DeviceEventKind.MediaRemoved || e.Kind == DeviceEventKind.RemoveableDiskRemoved)
				OnMediaRemoved(e);
		}

		/// <summary>
		/// if the media is removeable then check if we are copying from it
		/// </summary>
		/// <param name="e">event</param>
		private void OnMediaRemoved(DeviceEvent e)
		{
			// if there are any in the queue
			if (fCopyFileQueue.Count > 0)
			{
				// first check the top because this will already be being busy copied so we have to cancel all
				if (((CopyData)fCopyFileQueue.Peek()).SrcFile.StartsWith(e.Drive))
				{
					CancelAll();
				}
				else
				{
					// we know the top isn't the drive, so Lets iterate the rest and see if any come from it
					bool ejectAll = false;
					foreach (CopyData cd in fCopyFileQueue)
					{
						if (cd.SrcFile.StartsWith(e.Drive))
						{
							ejectAll = true;
						}
					}
					if (ejectAll)
					{
						CancelAll();
					} 
				}
			}
		}
	}
}
