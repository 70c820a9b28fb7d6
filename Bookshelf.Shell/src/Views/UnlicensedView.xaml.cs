/*
 * Code-behind that only loads its markup and supplies a custom UI Automation peer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// Interaction logic for UnlicensedView.xaml
	/// </summary>
	public partial class UnlicensedView : UserControl
	{
		public UnlicensedView()
		{
			InitializeComponent();
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new UnlicensedViewAutomationPeer(this);
		}
	}

	/// <summary>
	/// Reports the class name "UnlicensedView" and the Pane control type. It returns false for both
	/// content and control element, which keeps the control out of the content and control views of
	/// the automation tree.
	/// </summary>
	public class UnlicensedViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public UnlicensedViewAutomationPeer(UnlicensedView control) : base(control)
		{
		}

		protected override string GetClassNameCore()
		{
			return "UnlicensedView";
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
