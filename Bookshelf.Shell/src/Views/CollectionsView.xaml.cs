/*
 * Code-behind for a tree of collections that passes the user's selection, double-click, key, drop
 * and right-click input to the CollectionsViewModel in DataContext. Each handler first casts
 * DataContext and does nothing when it is not that view model. Drops go through a
 * TreeViewDragDropManager wrapped around the tree, which reports the item under the cursor, and
 * that item becomes the target for URL or file data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bookshelf.Shell.ClassExtensions;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for CollectionsView.xaml
    /// </summary>
    public partial class CollectionsView
    {
        #region Fields

        /// <summary>
        /// Built once over fCollections in the constructor; it tracks the drag, raises PerformDrop
        /// and supplies the ItemUnderDragCursor that OnPerformDrop reads.
        /// </summary>
        private readonly TreeViewDragDropManager fDragDropMgr;

        #endregion

        #region Methods

        public CollectionsView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because fCollections only exists once the XAML has
            // been loaded.
            fDragDropMgr = new TreeViewDragDropManager( fCollections );
            fDragDropMgr.PerformDrop += OnPerformDrop;
            fCollections.KeyDown += OnCollectionsKeyDown;
            fCollections.MouseDoubleClick += OnCollectionsDoubleClick;
            fCollections.SelectedItemChanged += OnCollectionsSelectedItemChanged;
            // Focusing the tree on load lets OnCollectionsKeyDown receive keys without a click
            // first.
            Loaded += OnCollectionsViewLoaded;
        }

        private void OnCollectionsViewLoaded( object sender, RoutedEventArgs e )
        {
            fCollections.Focus();
        }

        private void OnCollectionsSelectedItemChanged( object sender, RoutedPropertyChangedEventArgs<object> e )
        {
            var vm = DataContext as CollectionsViewModel;
            if ( vm == null )
            {
                return;
            }
            // NewValue is null when the selection is cleared, and the cast also gives null for
            // items of other types, so the view model can receive null.
            var citem = e.NewValue as CollectionItemViewModel;
            vm.OnSelectedChanged( citem );
        }

        private void OnCollectionsDoubleClick( object sender, MouseButtonEventArgs e )
        {
            var viewModel = DataContext as CollectionsViewModel;
            if ( viewModel == null )
            {
                return;
            }
            if ( viewModel.CanRenameCollection )
            {
                viewModel.RenameCollection();
                e.Handled = true;
            }
        }

        private void OnCollectionsKeyDown( object sender, KeyEventArgs e )
        {
            var viewModel = DataContext as CollectionsViewModel;
            if ( viewModel == null )
            {
                return;
            }
            // Delete and Backspace both remove; marking the event handled keeps the tree from
            // acting on the key as well.
            if ( e.Key == Key.Delete || e.Key == Key.Back )
            {
                viewModel.RemoveCollection();
                e.Handled = true;
                return;
            }
            // Return is handled only when renaming is allowed; otherwise the key passes on to the
            // tree unhandled.
            if ( e.Key == Key.Return )
            {
                if ( viewModel.CanRenameCollection )
                {
                    viewModel.RenameCollection();
                    e.Handled = true;
                    return;
                }
            }
            if ( e.Key == Key.V )
            {
                // Either Ctrl key counts; a plain V is left unhandled.
                if ( Keyboard.IsKeyDown( Key.LeftCtrl ) || Keyboard.IsKeyDown( Key.RightCtrl ) )
                {
                    viewModel.AddFromClipboard();
                    e.Handled = true;
                }
            }
        }

        private void OnPerformDrop( object sender, DragEventArgs e )
        {
            // Set before any check, so the cursor shows Copy even when the drop is then ignored.
            e.Effects = DragDropEffects.Copy;
            var viewModel = DataContext as CollectionsViewModel;
            if ( viewModel == null )
            {
                return;
            }
            // The URL format is tested first, so data that carries both a URL and a file list
            // takes the URL path.
            if ( e.Data.GetDataPresent( "UniformResourceLocator" ) )
            {
                var citem = fDragDropMgr.ItemUnderDragCursor as CollectionItemViewModel;
                if ( citem == null )
                {
                    return;
                }
                viewModel.UrlDrop( e.Data, citem );
            }
            else if ( e.Data.GetDataPresent( DataFormats.FileDrop ) )
            {
                // The as cast gives null when the file-drop data is not a string array, and the
                // drop is then dropped silently.
                var files = e.Data.GetData( DataFormats.FileDrop ) as string[];
                var citem = fDragDropMgr.ItemUnderDragCursor as CollectionItemViewModel;
                if ( files == null || citem == null )
                {
                    return;
                }
                viewModel.FileDrop( files, citem );
            }
        }

        private void OnCollectionsPreviewMouseRightButtonDown( object sender, MouseButtonEventArgs e )
        {
            // Select the right clicked item before the context menu comes up.
            if ( sender is TreeViewItem )
            {
                // Looks up the TreeViewItem that holds the clicked element through the
                // FindAncestor extension.
                var tvi = e.OriginalSource.FindAncestor<TreeViewItem>();
                if ( tvi != null )
                {
                    var item = tvi.DataContext as CollectionItemViewModel;
                    if ( item != null )
                    {
                        // Selecting the item raises SelectedItemChanged when the selection
                        // changes, so OnSelectedChanged runs before the context items are
                        // refreshed.
                        tvi.IsSelected = true;
                        var vm = DataContext as CollectionsViewModel;
                        if ( vm != null )
                        {
                            vm.RefreshContextItems( item );
                        }
                        // Handled only when the item holds a CollectionItemViewModel; clicks on
                        // anything else keep their default handling.
                        e.Handled = true;
                    }
                }
            }
        }
        #endregion
    }
}
