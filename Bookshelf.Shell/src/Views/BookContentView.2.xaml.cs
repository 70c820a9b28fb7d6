/*
 * Supplies the UI Automation peer for BookContentView: it reports that class name and the Pane
 * control type, and keeps the element out of both the control and content views.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace Bookshelf.Shell.Views
{
    public class BookContentViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public BookContentViewAutomationPeer(BookContentView control) : base(control) { }

        protected override string GetClassNameCore() { return "BookContentView"; }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Pane; }
        protected override bool IsContentElementCore() { return false; }
        protected override bool IsControlElementCore() { return false; }
    }
}
