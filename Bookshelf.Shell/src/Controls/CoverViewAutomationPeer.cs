/*
 * Accessibility peer for CoverViewListBox that keeps ListBox automation behaviour but reports the
 * control's name and localized type from resource strings.
 */
using System.Windows.Automation.Peers;
using Bookshelf.Shell.Properties;

namespace Bookshelf.Shell.Controls
{
    public class CoverViewAutomationPeer : ListBoxAutomationPeer
    {
        public CoverViewAutomationPeer( CoverViewListBox control ) : base( control )
        {
        }

        protected override string GetNameCore()
        {
            return Resources.CoverViewAccessibilityText;
        }

        protected override string GetLocalizedControlTypeCore()
        {
            return Resources.Grid;
        }
    }
}
