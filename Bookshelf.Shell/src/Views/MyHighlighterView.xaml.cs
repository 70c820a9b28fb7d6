using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for MyHighlighterView.xaml
    /// </summary>
    public partial class MyHighlighterView
    {
        #region Methods

        public MyHighlighterView()
        {
            InitializeComponent();
        }

        private void OnEditFriendsClick( object sender, RoutedEventArgs e )
        {
            ( (MyHighlighterViewModel)DataContext ).EditFriends();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new MyHighlighterViewAutomationPeer( this );
        }

        #endregion
    }

    /// <summary>
    /// MyHighlighterViewAutomationPeer implementation.
    /// </summary>
    public class MyHighlighterViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">MyHighlighterView that is associated with this MyHighlighterViewAutomationPeer.</param>
        public MyHighlighterViewAutomationPeer( MyHighlighterView control )
            : base( control )
        {
        }

        /// <summary>
        /// Gets the class name for this MyHighlighterView.
        /// </summary>
        /// <returns>The string "MyHighlighterView".</returns>
        protected override string GetClassNameCore()
        {
            return "MyHighlighterView";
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
