using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for SignInView.xaml
    /// </summary>
    public partial class SignInView
    {
        public SignInView()
        {
            InitializeComponent();
        }

        private void OnSignInUserClick( object sender, RoutedEventArgs e )
        {
            ( (SignInViewModel)DataContext ).SignInUser();
        }

        private void OnSignInCancelClick( object sender, RoutedEventArgs e )
        {
            ( (SignInViewModel)DataContext ).SignInCancel();
        }

        private void OnPasswordChanged( object sender, RoutedEventArgs e )
        {
            ( (SignInViewModel)DataContext ).Password = fPasswordTextBox.Password;
        }

        public void SetFocusedTextbox()
        {
            // Do handle input focus within the code-behind class because
            // the following API calls had no effect when triggered from
            // the ViewModel by an event as attached in XAML.
            if ( String.IsNullOrEmpty( fEmailTextBox.Text ) )
            {
                fEmailTextBox.Focus();
            }
            else
            {
                fPasswordTextBox.Focus();
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SignInViewAutomationPeer( this );
        }
    }

    /// <summary>
    /// SignInViewAutomationPeer implementation.
    /// </summary>
    public class SignInViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">SignInView that is associated with this SignInViewAutomationPeer.</param>
        public SignInViewAutomationPeer( SignInView control )
            : base( control )
        {
        }

        /// <summary>
        /// Gets the class name for this SignInView.
        /// </summary>
        /// <returns>The string "SignInView".</returns>
        protected override string GetClassNameCore()
        {
            return "SignInView";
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
