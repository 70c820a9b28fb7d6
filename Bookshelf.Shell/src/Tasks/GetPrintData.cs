using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Tasks
{
	/// <summary>
	/// Gets the pictures of the open book's pages from one page label to another for printing and its preview: each page's
	/// picture is written into a folder of this task and PageUrls lists them (file: URLs); Completed is raised when
	/// they are there (not when cancelled or failed).
	/// </summary>
	public class GetPrintData : AsyncTask, IDisposable
	{
		private readonly ILogEx fLog;
		private readonly string fISBN;
		private readonly string fFromPage;
		private readonly string fToPage;
		private readonly string fFolder;

		public event EventHandler Completed;

		public GetPrintData(ILogEx log, string isbn, string fromPage, string toPage)
		{
			fLog = log;
			fISBN = isbn;
			fFromPage = fromPage;
			fToPage = toPage;
			fFolder = Path.Combine(Path.GetTempPath(), "Bookshelf print", Guid.NewGuid().ToString("N"));
			PageUrls = new List<string>();
		}

		public IList<string> PageUrls { get; private set; }

		public bool IsBusy
		{
			get { return Busy; }
		}

		public void RunAsync()
		{
			Start();
		}

		public void Cancel()
		{
			CancelAsyncTask();
		}

		/// <summary>Stops the task and removes the pictures it wrote.</summary>
		public void Dispose()
		{
			Completed = null;
			EndTask(Timeout);
			try
			{
				if (Directory.Exists(fFolder))
				{
					Directory.Delete(fFolder, true);
				}
			}
			catch (IOException e)
			{
				fLog.Warn("GetPrintData - pictures left in {0}: {1}", fFolder, e.Message);
			}
		}

		protected override void ExecuteTask(object sender, DoWorkEventArgs e)
		{
			WEPUBBook book = WEPUBBook.GetOpenBook(fISBN);
			List<string> files = book.WritePagePictures(fFromPage, fToPage, fFolder);
			PageUrls = files.Select(f => new Uri(f).AbsoluteUri).ToList();
		}

		protected override void OnNotifyEnd()
		{
			base.OnNotifyEnd();
			if (Error != null)
			{
				fLog.Error(Error);
			}
			else if (!Cancelled && Completed != null)
			{
				Completed(this, EventArgs.Empty);
			}
		}
	}
}
