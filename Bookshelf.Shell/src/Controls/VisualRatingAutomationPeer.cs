/*
 * Exposes VisualRating to UI Automation as a Pane with the class name VisualRating. Because it
 * reports itself as neither a content element nor a control element, it is left out of the
 * automation tree's content and control views.
 */
using System.Windows.Automation.Peers;

namespace Bookshelf.Shell.Controls {
    public class VisualRatingAutomationPeer : FrameworkElementAutomationPeer {
        public VisualRatingAutomationPeer(VisualRating control) : base(control) {
        }

        protected override string GetClassNameCore() {
            return "VisualRating";
        }

        protected override AutomationControlType GetAutomationControlTypeCore() {
            return AutomationControlType.Pane;
        }

        protected override bool IsContentElementCore() {
            return false;
        }

        protected override bool IsControlElementCore() {
            return false;
        }
    }
}
