/*
 * Shows a folder browser dialog starting at the given path and returns the chosen folder, or null
 * for any result other than OK.
 */
using System.Windows.Forms;

namespace Bookshelf.Shell
{
	public class FolderChooser
	{
		public string ShowDialog(string currentPath)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.SelectedPath = currentPath;
			DialogResult result = fbd.ShowDialog();
			if (result == DialogResult.OK)
			{
				return fbd.SelectedPath;
			}
			return null;
		}
	}
}
