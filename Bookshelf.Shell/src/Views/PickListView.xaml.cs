using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for PickListView.xaml
    /// </summary>
    public partial class PickListView
    {
        #region Methods

        public PickListView()
        {
            InitializeComponent();
        }

        private void OnSubmitPickListClick( object sender, RoutedEventArgs e )
        {
            ( (PickListViewModel)DataContext ).SubmitPickList();
        }

        private void OnCancelPickListClick( object sender, RoutedEventArgs e )
        {
            ( (PickListViewModel)DataContext ).CancelPickList();
        }

        private void OnLoadPickListClick( object sender, RoutedEventArgs e )
        {
            ( (PickListViewModel)DataContext ).LoadPickList();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new PickListViewAutomationPeer( this );
        }

        #endregion
    }

    /// <summary>
    /// PickListViewAutomationPeer implementation.
    /// </summary>
    public class PickListViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">PickListView that is associated with this PickListViewAutomationPeer.</param>
        public PickListViewAutomationPeer( PickListView control )
            : base( control )
        {
        }

        /// <summary>
        /// Gets the class name for this PickListView.
        /// </summary>
        /// <returns>The string "PickListView".</returns>
        protected override string GetClassNameCore()
        {
            return "PickListView";
        }
        
        /// <summary>
        /// Returns the ControlType.Pane enumeration value.
        /// </summary>
        /// <returns>The ControlType.Pane enumeration value.</returns>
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
