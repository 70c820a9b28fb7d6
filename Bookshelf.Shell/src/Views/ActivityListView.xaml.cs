/*
 * Code-behind for the activity list; the constructor wraps the list control in a sorter, and
 * column header clicks are handed to it.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Shell.Controls;

namespace Bookshelf.Shell.Views
{

	public partial class ActivityListView
    {
		#region constructor

		public ActivityListView()
		{
			InitializeComponent();
		    fActivityListSorter = new ActivityListViewSorter(fActivityListView);
		}

		#endregion
		#region private methods

		void OnSortActivityList(object sender, RoutedEventArgs e)
		{
			// Clicks that do not come from a column header are ignored.
			var itemHead = sender as GridViewColumnHeader;
			if (itemHead == null)
			{
				return;
			}
			fActivityListSorter.Sort(itemHead);
		}

		#endregion
		#region attributes

		readonly ActivityListViewSorter fActivityListSorter;

		#endregion
	}
}
