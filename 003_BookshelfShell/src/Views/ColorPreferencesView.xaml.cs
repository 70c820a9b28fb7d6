using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace Bookshelf.Shell.Views
{
    public partial class ColorPreferencesView : UserControl
    {
        public ColorPreferencesView()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ColorPreferencesViewAutomationPeer(this);
        }
    }

    public class ColorPreferencesViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public ColorPreferencesViewAutomationPeer(ColorPreferencesView control) : base(control) { }

        protected override string GetClassNameCore() { return "ColorPreferencesView"; }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Pane; }
        protected override bool IsContentElementCore() { return false; }
        protected override bool IsControlElementCore() { return false; }
    }
}
