/*
 * Sorts activity rows in a ListView. Both items go to ActivityItemViewModel.CompareTo with the
 * inherited SortField, and the sign is flipped when SortDirection is Descending.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.ClassExtensions;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Controls
{
  class ActivityListViewSorter : ListViewSorter
		{
    public ActivityListViewSorter(ListView view)
      : base(view)
    {
      HideAdorner("Kind");
    }

		public override int Compare(object x, object y)
		{
			int result = 0;
			try
      {
        ActivityItemViewModel info1 = x as ActivityItemViewModel;
        ActivityItemViewModel info2 = y as ActivityItemViewModel;

        // If either object is not an ActivityItemViewModel, or is null, the pair compares as
        // equal.
        if (info1 == null || info2 == null)
          return 0;


        result = info1.CompareTo(info2, this.SortField);
        //if we are reverse sorting let's just reverse "result"
        if (this.SortDirection == System.ComponentModel.ListSortDirection.Descending)
        {
					// Negating reverses the order; for example, a result of 1 becomes -1.
					result *= -1;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}
	}
}
