using System.Drawing.Printing;
using System.Windows.Forms;

namespace Bookshelf.Shell.Forms
{
	/// <summary>
	/// The printer and page settings the program's print jobs share: one document whose printer the page setup dialog
	/// works on.
	/// </summary>
	public static class PrintManager
	{
		private static PrintDocument fPrintDoc;
		private static PageSetupDialog fPageSetupDlg;

		public static PrintDocument PrintDoc
		{
			get { return fPrintDoc ?? (fPrintDoc = new PrintDocument()); }
		}

		public static PageSetupDialog PageSetupDlg
		{
			get { return fPageSetupDlg ?? (fPageSetupDlg = new PageSetupDialog { Document = PrintDoc }); }
		}

		/// <summary>Whether the printer chosen (the default one at first) is installed.</summary>
		public static bool PrinterValid
		{
			get { return PrintDoc.PrinterSettings.IsValid; }
		}
	}
}
