using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Tasks
{
	/// <summary>
	/// The bookshelf search: setting SearchTerms runs the book list manager's search in the background (the titles
	/// found are taken from its BookList as they come); empty terms clear the search (SearchCleared). Terms set while a
	/// search runs cancel it and start anew when it has stopped. Cancel stops a search (SearchCanceled); disposing the
	/// book list manager ends a running one. MissingBooks: the titles found that are not on this computer.
	/// </summary>
	public class BookshelfSearch : AsyncTask
	{
		private readonly ILogEx fLog;
		private readonly WBookListManager fListManager;
		private readonly WAssetManager fAssetManager;
		private bool fRestart;

		public event EventHandler SearchCleared;
		public event EventHandler SearchCanceled;

		public BookshelfSearch(ILogEx log, WBookListManager listManager, WAssetManager assetManager)
		{
			fLog = log;
			fListManager = listManager;
			fAssetManager = assetManager;
		}

		public WSearchTerms SearchTerms
		{
			get { return fListManager.SearchTerms; }
			set
			{
				fListManager.SearchTerms = value;
				MissingBooks = null;
				if (Busy)
				{
					fRestart = true;
					CancelAsyncTask();
					return;
				}
				Run();
			}
		}

		public bool IsSet
		{
			get { return !fListManager.SearchTerms.IsEmpty(); }
		}

		/// <summary>The URLs of the titles found that are not on this computer; null when there are none.</summary>
		public ArrayList MissingBooks { get; private set; }

		public void Cancel()
		{
			fRestart = false;
			if (Busy)
			{
				CancelAsyncTask();
			}
		}

		protected override void ExecuteTask(object sender, DoWorkEventArgs e)
		{
			fLog.Verbose("BookshelfSearch - search for {0}", fListManager.SearchTerms.Smart);
			fListManager.BuildResults();
			if (Cancelled)
			{
				return;
			}
			ArrayList missing = new ArrayList(fListManager.ResultURLs().Where(url => !fAssetManager.AssetExists(url)).ToList());
			MissingBooks = missing.Count > 0 ? missing : null;
			ReportProgress(1, 1);
		}

		protected override void OnNotifyEnd()
		{
			base.OnNotifyEnd();
			if (fRestart)
			{
				fRestart = false;
				Run();
			}
			else if (Cancelled && SearchCanceled != null)
			{
				SearchCanceled(this, EventArgs.Empty);
			}
		}

		private void Run()
		{
			if (IsSet)
			{
				Start();
			}
			else if (SearchCleared != null)
			{
				SearchCleared(this, EventArgs.Empty);
			}
		}
	}
}
