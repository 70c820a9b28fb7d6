/*
 * Code-behind for the asset details list. Clicking a column header sorts the list through a sorter
 * built over the list control, and Return activates the selection through the view model. The
 * context menu opens only when the view model offers items. A custom automation peer gives the
 * view a fixed class name for UI Automation.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// Asset Details User Interaction Logic
	/// </summary>
	public partial class AssetDetailsView
	{
		/// <summary>
		/// Built once in the constructor after InitializeComponent, since the named list control
		/// exists only from then on.
		/// </summary>
		private readonly ListViewSorter fDetailListSorter;

		/// <summary>
		/// Constructor
		/// </summary>
		public AssetDetailsView()
		{
			InitializeComponent();
			fDetailListSorter = new AssetDetailViewSorter(fAssetDetailView);
		}

		private void OnSortDetailList(object sender, RoutedEventArgs e)
		{
			var clicked = sender as GridViewColumnHeader;
			if (clicked == null)
				return;

			fDetailListSorter.Sort(clicked);
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			var vm = DataContext as AssetDetailsViewModel;

			// Return is marked handled after activation so it is not processed any further up the
			// tree.
			if (e.Key == Key.Return)
			{
				vm.Activate();
				e.Handled = true;
			}
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new AssetDetailViewAutomationPeer(this);
		}

		/// <summary>
		/// Marking the event handled cancels the menu, so it stays closed when there is no view
		/// model or its ContextItems list is null or empty.
		/// </summary>
		private void OnAssetDetailsContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var vm = DataContext as AssetDetailsViewModel;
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
	/// AssetDetailsView accessibility support. Customized to enable
	/// automated testing.
	/// </summary>
	public class AssetDetailViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public AssetDetailViewAutomationPeer(AssetDetailsView control)
			: base(control)
		{
		}

		protected override string GetClassNameCore()
		{
			return "AssetDetailView";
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
