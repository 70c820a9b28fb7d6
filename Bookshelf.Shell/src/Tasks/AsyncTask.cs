using System;
using System.ComponentModel;
using System.Threading;

namespace Bookshelf.Shell.Tasks
{
	/// <summary>
	/// A job run on a BackgroundWorker. Start raises AsyncTaskStart, the job reports its progress through
	/// ReportProgress (AsyncTaskProgress) and its end is raised as AsyncTaskEnd with its error or cancellation; the events
	/// come on the thread that called Start when that thread has a synchronization context (the UI thread).
	/// </summary>
	public abstract class AsyncTask
	{
		/// <summary>How long (ms) to wait for a task to end.</summary>
		public static readonly int Timeout = 5000;

		private readonly BackgroundWorker fWorker;
		private readonly ManualResetEvent fDone;

		public event EventHandler AsyncTaskStart;
		public event EventHandler<AsyncTaskProgressEventArgs> AsyncTaskProgress;
		public event EventHandler<AsyncTaskEndEventArgs> AsyncTaskEnd;

		protected AsyncTask()
		{
			MaxRetry = 3;
			fDone = new ManualResetEvent(true);
			fWorker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
			fWorker.DoWork += OnDoWork;
			fWorker.ProgressChanged += (sender, e) => OnNotifyProgress((AsyncTaskProgressEventArgs)e.UserState);
			fWorker.RunWorkerCompleted += OnWorkerCompleted;
		}

		public int MaxRetry { get; set; }

		/// <summary>What the task's owner wants to keep with it.</summary>
		public object Tag { get; set; }

		public bool Busy
		{
			get { return fWorker.IsBusy; }
		}

		public bool Cancelled { get; private set; }

		public Exception Error { get; private set; }

		public void Start()
		{
			Cancelled = false;
			Error = null;
			fDone.Reset();
			OnNotifyStart();
			fWorker.RunWorkerAsync();
		}

		public void CancelAsyncTask()
		{
			Cancelled = true;
			if (fWorker.IsBusy)
			{
				fWorker.CancelAsync();
			}
		}

		/// <summary>Waits up to inTimeout ms for the job to finish its work.</summary>
		public void WaitForCallComplete(int inTimeout)
		{
			fDone.WaitOne(inTimeout);
		}

		/// <summary>Cancels the job and waits up to inTimeout ms for it to stop.</summary>
		public void EndTask(int inTimeout)
		{
			CancelAsyncTask();
			WaitForCallComplete(inTimeout);
		}

		protected abstract void ExecuteTask(object sender, DoWorkEventArgs e);

		protected void ReportProgress(int inPos, int inMax)
		{
			fWorker.ReportProgress(0, new AsyncTaskProgressEventArgs(inPos, inMax));
		}

		protected virtual void OnNotifyStart()
		{
			if (AsyncTaskStart != null)
			{
				AsyncTaskStart(this, EventArgs.Empty);
			}
		}

		protected virtual void OnNotifyProgress(AsyncTaskProgressEventArgs e)
		{
			if (AsyncTaskProgress != null)
			{
				AsyncTaskProgress(this, e);
			}
		}

		protected virtual void OnNotifyEnd()
		{
			if (AsyncTaskEnd != null)
			{
				AsyncTaskEnd(this, new AsyncTaskEndEventArgs(Error, Cancelled));
			}
		}

		private void OnDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				ExecuteTask(sender, e);
			}
			finally
			{
				e.Cancel = Cancelled;
				fDone.Set();
			}
		}

		private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			Error = e.Error;
			Cancelled = Cancelled || e.Cancelled;
			OnNotifyEnd();
		}
	}

	public class AsyncTaskEndEventArgs : AsyncCompletedEventArgs
	{
		public AsyncTaskEndEventArgs(Exception error, bool cancelled) : base(error, cancelled, null)
		{
		}
	}

	public class AsyncTaskProgressEventArgs : EventArgs
	{
		public AsyncTaskProgressEventArgs(int inPos, int inMax)
		{
			State = new ProgressState(inPos, inMax);
		}

		public ProgressState State { get; private set; }

		public float Progress
		{
			get { return State.Progress; }
		}

		/// <summary>Where a task stands: Pos of Max (Max below 1 when the end is not known).</summary>
		public class ProgressState
		{
			public ProgressState(int inPos, int inMax)
			{
				Pos = inPos;
				Max = inMax;
			}

			public int Pos { get; private set; }
			public int Max { get; private set; }

			public float Progress
			{
				get { return Max > 0 ? (float)Pos / Max : 0; }
			}
		}
	}
}
