using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for FigureListView.xaml
    /// </summary>
    public partial class FigureListView : UserControl
    {
        private readonly ListBoxDragDropManager fDragDropMgr;

        public FigureListView()
        {
            InitializeComponent();
            // Created after InitializeComponent because fListView exists only once the XAML is
            // loaded; the manager raises PerformDrag when a drag starts.
            fDragDropMgr = new ListBoxDragDropManager(fListView);
            fDragDropMgr.PerformDrag += OnPerformDrag;
        }

        private void OnPerformDrag(object sender, EventArgs e)
        {
            try
            {
                // We only support dragging a single item, so the ItemToDrag should be a FigureItemViewModel
                FigureItemViewModel itemModel = fDragDropMgr.ItemToDrag as FigureItemViewModel;
                // Items that are not figure view models, or carry no figure, start no drag.
                if (itemModel == null || itemModel.Figure == null)
                {
                    return;
                }

                // Drag this figure item to another application
                string figureurl = itemModel.Figure.URL;
                string figuretitle = itemModel.Figure.Title;

                // Prepare data object
                DataObject dataObject = new DataObject();

                // Add drag and drop data formats
                dataObject.SetData(DataFormats.Text, figuretitle, true);
                // Drop targets get the title as plain text and the figure URL as a link, and may
                // either copy or link it.
                dataObject.SetData("UniformResourceLocator", figureurl);

                // Start actual drag operation
                DragDrop.DoDragDrop(fListView, dataObject, DragDropEffects.Copy | DragDropEffects.Link);
            }
            catch (Exception ex)
            {
                // Failures during the drag are logged instead of thrown, and are dropped silently
                // when no logger is registered.
                ILogEx log = IoC.Get<ILogEx>();
                if (log != null)
                {
                    log.Error(ex);
                }
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // If we pressed a Return - we want to activate the current item
            if (e.Key == Key.Return)
            {
                ActivateCurrentItem();
                e.Handled = true;
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ActivateCurrentItem();
            e.Handled = true;
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Make sure we are still the only way for the current item to send out its name
            FigureListViewModel dataContext = DataContext as FigureListViewModel;
            if (dataContext == null)
            {
                return;
            }
            

            ListViewItem item = sender as ListViewItem;
            if (item != null && item.IsSelected)
            {
                // Clicking an already selected row does not change the selection, so the change is
                // raised by hand to make bindings read CurrentItem again.
                dataContext.NotifyOfPropertyChange("CurrentItem");
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Make sure we are still the only way for the current item to send out its name
            FigureListViewModel dataContext = DataContext as FigureListViewModel;
            if (dataContext == null)
            {
                return;
            }

            ListViewItem item = sender as ListViewItem;
            // Space on a selected row re-announces the current item in the same way.
            if (item != null && item.IsSelected && e.Key == Key.Space)
            {
                dataContext.NotifyOfPropertyChange("CurrentItem");
            }
        }

        private void ActivateCurrentItem()
        {
            // Get data context
            FigureListViewModel dataContext = DataContext as FigureListViewModel;
            // Without a view model or a current item there is nothing to show.
            if (dataContext == null || dataContext.CurrentItem == null)
            {
                return;
            }

            // Show the figure
            dataContext.ShowFigure();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FigureListViewAutomationPeer(this);
        }

        private void OnFigureListContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Refuse to display an empty menu
            FigureListViewModel model = this.DataContext as FigureListViewModel;
            // Setting Handled cancels opening, so the menu opens only when the view model has at
            // least one context item.
            if (model == null)
            {
                e.Handled = true;
                return;
            }

            // No context menu
            if (model.ContextItems == null)
            {
                e.Handled = true;
                return;
            }

            // Empty context menu?
            if (model.ContextItems.Count == 0)
            {
                e.Handled = true;
                return;
            }

            // Create the context menu and prevent propagation of this event
            e.Handled = false;
        }
    }

    /// <summary>
    /// Reports the view as a pane hidden from both the content and control views of the automation
    /// tree.
    /// </summary>
    public class FigureListViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public FigureListViewAutomationPeer(FigureListView control)
            : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "FigureListView";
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
