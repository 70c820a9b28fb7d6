using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for CopyInfoView.xaml
    /// </summary>
    public partial class CopyInfoView
    {
        public CopyInfoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Swaps in the custom peer, so UI Automation sees the class name and Pane type below
        /// instead of the defaults.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CopyInfoViewAutomationPeer( this );
        }
    }

    /// <summary>
    /// CopyInfoViewAutomationPeer implementation.
    /// </summary>
    public class CopyInfoViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">CopyInfoView that is associated with this CopyInfoViewAutomationPeer.</param>
        public CopyInfoViewAutomationPeer( CopyInfoView control )
            : base( control )
        {
        }

        /// <summary>
        /// Gets the class name for this CopyInfoView.
        /// </summary>
        /// <returns>The string "CopyInfoView".</returns>
        protected override string GetClassNameCore()
        {
            // UI Automation clients can match on this ClassName string, so changing it breaks
            // lookups that use it.
            return "CopyInfoView";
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

        /// <summary>
        /// With this and IsContentElementCore false, only the raw automation tree lists this view.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
