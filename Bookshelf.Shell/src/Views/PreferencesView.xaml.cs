/*
 * Code-behind for the preferences dialog: the save click calls Save on the view model. Two
 * handlers keep list box focus and selection in step, so a focused item becomes selected and a
 * selected item takes focus. Each checks the current state first, which stops them from triggering
 * each other again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// PreferencesView -- view for Preferences dialog.
	/// </summary>
	public partial class PreferencesView
	{
		/// <summary>
		/// Construct a PreferencesView
		/// </summary>
		public PreferencesView()
		{
			this.InitializeComponent();
		}

		private void OnSaveClick(object sender, RoutedEventArgs e)
		{
			((PreferencesViewModel)this.DataContext).Save();
		}

		private void OnListItemGotFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			var lbi = (e.OriginalSource as ListBoxItem);
			if (lbi != null && !lbi.IsSelected)
				lbi.IsSelected = true;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var lbi = (e.OriginalSource as ListBoxItem);
			if (lbi != null && lbi.IsSelected && !lbi.IsFocused)
				lbi.Focus();
		}
	}
}
