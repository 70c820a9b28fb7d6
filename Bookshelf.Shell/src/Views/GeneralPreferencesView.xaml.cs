/*
 * Code-behind for a preferences page whose one action, the change-download-location button, is
 * passed to GeneralPreferencesViewModel.ChangeDownloadLocation through the data context. Its
 * automation peer reports the class name "GeneralPreferencesView" and a Pane type, and leaves the
 * element out of both the content and control views.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for GeneralPreferencesView.xaml
    /// </summary>
    public partial class GeneralPreferencesView : UserControl
    {
        public GeneralPreferencesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for any other data context type, and a null
        /// data context gives a NullReferenceException.
        /// </summary>
        private void OnChangeDownloadLocationClick(object sender, RoutedEventArgs e)
        {
            ((GeneralPreferencesViewModel)DataContext).ChangeDownloadLocation();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GeneralPreferencesViewAutomationPeer(this);
        }
    }

    public class GeneralPreferencesViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public GeneralPreferencesViewAutomationPeer(GeneralPreferencesView control)
            : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "GeneralPreferencesView";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }

        /// <summary>
        /// With both checks returning false, automation clients that use the control or content
        /// view skip this pane, though it stays in the raw view.
        /// </summary>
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
