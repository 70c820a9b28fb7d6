/*
 * Hosts the XAML-defined content of a user control and gives it its own UI Automation peer. The
 * peer reports the class name "DRMNotifyView" and a Pane control type, and leaves the element out
 * of both the content and control views of the automation tree.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for DRMNotifyView.xaml
    /// </summary>
    public partial class DRMNotifyView : UserControl
    {
        public DRMNotifyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF calls this when automation first asks for the element's peer, so the custom peer
        /// replaces the default one.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new DRMNotifyViewAutomationPeer(this);
        }
    }

    public class DRMNotifyViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public DRMNotifyViewAutomationPeer(DRMNotifyView control)
            : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "DRMNotifyView";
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
