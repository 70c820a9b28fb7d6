using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for ReferencePreferencesView.xaml
    /// </summary>
    public partial class ReferencePreferencesView
    {
        #region Methods

        public ReferencePreferencesView()
        {
            // Must run before any named element from the XAML is touched.
            InitializeComponent();
        }

        /// <summary>
        /// Without this override WPF would build a default peer, losing the custom class name and
        /// Pane type.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ReferencePreferencesViewAutomationPeer( this );
        }

        #endregion
    }

    /// <summary>
    /// ReferencePreferencesViewAutomationPeer implementation.
    /// </summary>
    public class ReferencePreferencesViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">ReferencePreferencesView that is associated with this ReferencePreferencesViewAutomationPeer.</param>
        public ReferencePreferencesViewAutomationPeer( ReferencePreferencesView control )
            : base( control )
        {
        }

        /// <summary>
        /// Gets the class name for this ReferencePreferencesView.
        /// </summary>
        /// <returns>The string "ReferencePreferencesView".</returns>
        protected override string GetClassNameCore()
        {
            // A literal, so it must be edited by hand if the view is renamed; automation lookups
            // by ClassName depend on it.
            return "ReferencePreferencesView";
        }
        
        /// <summary>
        /// Returns the ControlType.Pane enumeration value.
        /// </summary>
        /// <returns>The ControlType.Pane enumeration value.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }
        
        /// <summary>
        /// Neither a content nor a control element, so only the raw automation tree lists this
        /// pane.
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
