/*
 * Code-behind for the notes list. Double-click or Return edits the current note when the view
 * model allows it. A click or Space on a row that is already selected announces CurrentItem again,
 * so the view model reacts even though the selection did not change. A right-button press
 * refreshes the context items before the menu opens, and the opening handler cancels the menu when
 * there are none.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// NotesListView -- custom list view for annotations.
	/// </summary>
	public partial class NotesListView
	{
		public NotesListView()
		{
			this.InitializeComponent();
		}

		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ActivateCurrentItem();
			e.Handled = true;
		}

		// Must doubleclick on an existing selected item to activate.
		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var vm = DataContext as NotesListViewModel;
			if (vm == null)
				return;

			// The sender is the row itself, and a click on a row that is already selected raises
			// no selection change, so this is the only signal the view model gets.
			var item = sender as ListViewItem;
			if (item != null && item.IsSelected)
				vm.NotifyOfPropertyChange("CurrentItem");	// Let view model respond to current selection
		}

		// Must hit space on an existing selected item to activate.
		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			var vm = DataContext as NotesListViewModel;
			if (vm == null)
				return;

			var item = sender as ListViewItem;
			if (item != null && item.IsSelected && e.Key == Key.Space)
				vm.NotifyOfPropertyChange("CurrentItem");	// Let view model respond to current selection
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key != Key.Return)
				return;

			ActivateCurrentItem();
			e.Handled = true;
		}

		/// <summary>
		/// Shared by double-click and Return; does nothing without a view model or current item, or
		/// when CanEditNote is false.
		/// </summary>
		private void ActivateCurrentItem()
		{
			var vm = DataContext as NotesListViewModel;
			if (vm == null || vm.CurrentItem == null)
				return;

			if (vm.CanEditNote)
				vm.EditNote();
		}

		private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			var vm = DataContext as NotesListViewModel;
			if (vm == null)
				return;

			// Runs in the preview phase, before ContextMenuOpening, so the emptiness check there
			// sees the refreshed items.
			vm.RefreshContextItems();
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new NotesListViewAutomationPeer(this);
		}

		private void OnNotesListContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var vm = DataContext as NotesListViewModel;
			if (vm == null)
			{
				e.Handled = true;
				return;
			}
			if (vm.ContextItems == null)
			{
				e.Handled = true;
				return;
			}
			if (vm.ContextItems.Count == 0)
			{
				e.Handled = true;
				return;
			}
			e.Handled = false;
		}
	}

	/// <summary>
	/// NotesListView accessibility support. Customized to enable
	/// automated testing.
	/// </summary>
	public class NotesListViewAutomationPeer : FrameworkElementAutomationPeer
	{
		/// <summary>
		/// Reports the view as a pane named NotesListView and keeps it out of both the content and
		/// control views of the automation tree.
		/// </summary>
		public NotesListViewAutomationPeer(NotesListView control)
			: base(control)
		{
		}

		protected override string GetClassNameCore()
		{
			return "NotesListView";
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Pane;
		}

		protected override bool IsContentElementCore()
		{
			return false;
		}

		protected override bool IsControlElementCore()
		{
			return false;
		}
	}

}
