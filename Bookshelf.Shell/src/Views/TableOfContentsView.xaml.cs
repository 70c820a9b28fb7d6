using System;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;
using Caliburn.Micro;
using Autofac;
using Bookshelf.Base;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.ViewModels;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// Interaction logic for TableOfContentsView.xaml
	/// </summary>
	public partial class TableOfContentsView : UserControl
	{
		private readonly TreeViewDragDropManager fDragDropMgr;
		private bool fIsLoaded;

		public TableOfContentsView()
		{
			InitializeComponent();
			fIsLoaded = false;

			// Set up drag and drop
			fDragDropMgr = new TreeViewDragDropManager(fTOCView);
			fDragDropMgr.PerformDrag += DragDropMgrPerformDrag;

			// Handle tree view events
			fTOCView.Loaded += OnTreeViewLoaded;
			fTOCView.SelectedItemChanged += OnSelectedItemChanged;
		}

		#region Drag/Drop
		/// <summary>
		/// Invoked after a drag operation has started.  (Contents of the item are being dragged somewhere)
		/// </summary>
		private void DragDropMgrPerformDrag(object sender, EventArgs e)
		{
			try
			{
				var vm = fDragDropMgr.ItemToDrag as PictureBookTableOfContentsItemViewModel;

				if (vm != null)
				{
					OnPerformDragForPictureBook(vm);
				}

				var searchItem = fDragDropMgr.ItemToDrag as TableOfContentsSearchItemViewModel;
				
				if (searchItem != null)
				{
					OnPerformDragForSearchItem(searchItem);
				}
			}
			catch (Exception ex)
			{
				ILogEx log = IoC.Get<ILogEx>();

				if (log != null)
				{
					log.Error(ex);
				}
			}
		}

		/// <summary>
		/// Gets the URL and the text from the view model and does a drag and drop with a linkable URL.
		/// </summary>
		private void OnPerformDragForPictureBook( PictureBookTableOfContentsItemViewModel vm )
		{
			DataObject dobj = new DataObject();

			// Gets the text from picture book data
			string outlineText = vm.Data.GetOutlineText();

			// Gets the URL from picture book data
			string url = vm.Data.GetURL();
			
			// Sets the data in the format of text
			dobj.SetData( DataFormats.Text, outlineText, true );
			
			// Sets the data in the format of URL
			dobj.SetData( "UniformResourceLocator", url );

			// Do the drag and drop
			DragDrop.DoDragDrop( fTOCView, dobj, DragDropEffects.Copy | DragDropEffects.Link );
		}

		/// <summary>
		/// Takes the URLDescription from the view model and URL and does a drag and drop with the link URL.
		/// </summary>
		private void OnPerformDragForSearchItem(TableOfContentsSearchItemViewModel vm)
		{
			DataObject dobj = new DataObject();

			// If there is a URLDescription put it in a drag/drop
			if (!string.IsNullOrEmpty(vm.Data.URLDescription))
			{
				// Sets the URLDescription in the format of text
				dobj.SetData(DataFormats.Text, vm.Data.URLDescription, true);

				// Sets the URL in the format of URL
				dobj.SetData("UniformResourceLocator", vm.Data.URL);
				DragDrop.DoDragDrop(fTOCView, dobj, DragDropEffects.Copy | DragDropEffects.Link);
			}
		}
		#endregion

		/// <summary>
		/// Sets the current item.
		/// </summary>
		private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var vm = DataContext as TableOfContentsViewModel;

			if (vm != null)
			{
				var item = e.NewValue as TreeItemViewModel;

				if (item != null && fIsLoaded)
				{
					vm.CurrentItem = item;
				}
			}
		}

		private void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
		{
			try
			{
				TreeViewItem tvItem = e.OriginalSource as TreeViewItem;

				if (tvItem != null && fTOCView.IsKeyboardFocusWithin)
				{
					tvItem.Focus();
				}
			}
			catch (Exception ex)
			{
				ILogEx log = IoC.Get<ILogEx>();

				if (log != null)
				{
					log.Error(ex);
				}
			}
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new TableOfContentsViewAutomationPeer(this);
		}

		private void OnTreeViewLoaded(object sender, RoutedEventArgs e)
		{
			fIsLoaded = true;

			if (DataContext is TableOfContentsViewModel vm)
			{
				if (vm.CurrentItem != null)
				{
					vm.CurrentItem.IsSelected = true;
				}
			}
		}
	}

	public class TableOfContentsViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public TableOfContentsViewAutomationPeer(TableOfContentsView control) : base(control)
		{
		}

		protected override string GetClassNameCore()
		{
			return "TableOfContentsView";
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
