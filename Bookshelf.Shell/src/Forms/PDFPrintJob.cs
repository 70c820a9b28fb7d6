using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;

namespace Bookshelf.Shell.Forms
{
	/// <summary>
	/// Prints a PDF the web renderer wrote: the user picks the printer first, then the file goes to that printer
	/// through the program Windows prints PDF files with, as the renderer wrote it (the disclaimer and header are not
	/// stamped onto it here). PrintJobEnd tells the job is over (CurrentPage -1 when it could not start).
	/// </summary>
	public class PDFPrintJob
	{
		public event EventHandler<PrintJobEventArgs> PrintJobEnd;

		public bool ShowDialog()
		{
			using (var dialog = new PrintDialog { Document = PrintManager.PrintDoc, UseEXDialog = true })
			{
				return dialog.ShowDialog() == DialogResult.OK;
			}
		}

		public void Start(string inFile, string inTitle, string inDisclaimer, string inHeader)
		{
			int page = -1;
			try
			{
				var info = new ProcessStartInfo(inFile)
				{
					Verb = "printto",
					Arguments = "\"" + PrintManager.PrintDoc.PrinterSettings.PrinterName + "\"",
					UseShellExecute = true,
					WindowStyle = ProcessWindowStyle.Hidden
				};
				using (Process.Start(info))
				{
					page = 0;
				}
			}
			catch (Exception e) when (e is Win32Exception || e is FileNotFoundException || e is InvalidOperationException)
			{
				IoC.Get<ILogEx>().Error("Printing \"{0}\" ({1}) failed: {2}", inTitle, inFile, e.Message);
			}
			PrintJobEnd?.Invoke(this, new PrintJobEventArgs(page));
		}
	}
}
