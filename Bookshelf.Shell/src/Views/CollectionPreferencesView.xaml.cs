/*
 * Code-behind for the collection preferences panel. Its only custom behaviour is accessibility: it
 * supplies its own automation peer, which reports the class name CollectionPreferencesView and the
 * Pane control type and keeps the panel out of the control and content views of the automation
 * tree.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Bookshelf.Shell.Views
{
    public partial class CollectionPreferencesView : UserControl
    {
        public CollectionPreferencesView()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CollectionPreferencesViewAutomationPeer(this);
        }
    }

    public class CollectionPreferencesViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public CollectionPreferencesViewAutomationPeer(CollectionPreferencesView control) : base(control) { }

        protected override string GetClassNameCore() { return "CollectionPreferencesView"; }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Pane; }
        protected override bool IsContentElementCore() { return false; }
        protected override bool IsControlElementCore() { return false; }
    }
}
