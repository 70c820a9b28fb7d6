/*
 * Code-behind for the about view, which only loads its markup.
 */
using System.Windows;

namespace Bookshelf.Shell.Views
{
	public partial class AboutView
	{
		#region constructor
		public AboutView()
		{
			InitializeComponent();
		}
		#endregion
	}
}
