using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for PickListGroupView.xaml
    /// </summary>
    public partial class PickListGroupView
    {
        #region Methods

        public PickListGroupView()
        {
            // Loads the XAML; named elements stay null until this runs.
            InitializeComponent();
        }

        /// <summary>
        /// Returns the peer below, so automation sees ClassName "PickListGroupView" and type Pane.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new PickListGroupViewAutomationPeer( this );
        }

        #endregion
    }

    /// <summary>
    /// PickListGroupViewAutomationPeer implementation.
    /// </summary>
    public class PickListGroupViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">PickListGroupView that is associated with this PickListGroupViewAutomationPeer.</param>
        public PickListGroupViewAutomationPeer( PickListGroupView control )
            : base( control )
        {
        }

        /// <summary>
        /// Gets the class name for this PickListGroupView.
        /// </summary>
        /// <returns>The string "PickListGroupView".</returns>
        protected override string GetClassNameCore()
        {
            // A fixed literal, not the reflected type name, so renaming the class leaves this
            // ClassName unchanged.
            return "PickListGroupView";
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
        /// False here and in IsContentElementCore keeps the view out of the control and content
        /// automation views.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
