/*
 * User control for a friends preferences page. The add and remove buttons call into
 * FriendsPreferencesViewModel, and clicks on grid column headers sort the list through a
 * FriendsListViewSorter built over the list view. Its automation peer reports the class name
 * "FriendsPreferencesView" and a Pane type, and keeps the element out of the content and control
 * views.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for FriendsPreferencesView.xaml
    /// </summary>
    public partial class FriendsPreferencesView : UserControl
    {
        /// <summary>
        /// Typed as the base ListViewSorter, so only its Sort method is used here.
        /// </summary>
        private readonly ListViewSorter fFriendsListSorter;

        public FriendsPreferencesView()
        {
            InitializeComponent();
            // The sorter needs the named list view, so it is created after InitializeComponent has
            // built it.
            fFriendsListSorter = new FriendsListViewSorter(fFriendsListView);
        }

        /// <summary>
        /// The direct cast throws if the data context is not a FriendsPreferencesViewModel.
        /// </summary>
        private void OnAddFriendClick(object sender, RoutedEventArgs e)
        {
            ((FriendsPreferencesViewModel)DataContext).AddFriend();
        }

        private void OnRemoveFriendClick(object sender, RoutedEventArgs e)
        {
            ((FriendsPreferencesViewModel)DataContext).RemoveFriend();
        }

        private void OnSortFriendsList(object sender, RoutedEventArgs e)
        {
            // If the sender is not clicked header - bail out
            GridViewColumnHeader columnHeader = sender as GridViewColumnHeader;
            // Events raised by anything other than a column header are ignored.
            if (columnHeader == null)
            {
                return;
            }

            // Sort via our helper class
            fFriendsListSorter.Sort(columnHeader);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FriendsPreferencesViewAutomationPeer(this);
        }
    }

    public class FriendsPreferencesViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public FriendsPreferencesViewAutomationPeer(FriendsPreferencesView control)
            : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "FriendsPreferencesView";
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
