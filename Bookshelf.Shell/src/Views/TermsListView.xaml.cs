/*
 * Code-behind for a list of terms that lets callers select an entry by index or by term id. Clicks
 * and Space presses on a row that is already selected are forwarded to the view model's
 * NotifyShowTerm. Selecting by id searches the view model's Items and scrolls the row into view
 * when it has no container yet.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Shell.ViewModels;
using System.Windows.Input;

namespace Bookshelf.Shell.Views
{
	public partial class TermsListView : UserControl
	{
		public TermsListView()
		{
			InitializeComponent();
		}

		public void SelectIndex(int idx)
		{
			fListView.SelectedIndex = idx;
		}

		public bool SelectTerm(int id)
		{
			// Returns false when DataContext is not a TermsListViewModel or when no item has the
			// id, and the first matching item wins.
			if (DataContext is TermsListViewModel vm)
			{
				foreach (var item in vm.Items)
				{
					if (item.GetTermId() == id)
					{
						fListView.SelectedItem = item;
						var listViewItem = (ListViewItem)fListView.ItemContainerGenerator.ContainerFromItem(item);
						
						// A null container means the row has not been generated, so scrolling
						// brings it into view.
						if (listViewItem == null)
						{
							fListView.ScrollIntoView(item);
						}
						
						return true;
					}
				}
			}
			return false;
		}

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if ( !(DataContext is TermsListViewModel vm))
			{
				return;
			}
			// This is a preview handler, so it runs before the click changes the selection.
			// IsSelected is therefore true only for a row that was already selected, and a first
			// click just selects the row.
			if (sender is ListViewItem lvItem && lvItem.IsSelected)
			{
				vm.NotifyShowTerm();
			}
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (!(DataContext is TermsListViewModel vm))
			{
				return;
			}
			// Only Space on a selected row shows the term, and other keys are left alone.
			if (sender is ListViewItem lvItem && lvItem.IsSelected && 
				e.Key == Key.Space)
			{
				vm.NotifyShowTerm();
			}
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new TermsListViewAutomationPeer(this);
		}
	}

	public class TermsListViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public TermsListViewAutomationPeer(TermsListView control) : base(control)
		{
		}

		protected override string GetClassNameCore()
		{
			return "TermsListView";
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
