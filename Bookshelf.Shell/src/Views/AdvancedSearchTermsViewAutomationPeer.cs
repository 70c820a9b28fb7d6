/*
 * Automation peer that reports the search terms view under a fixed class name as a pane.
 */
using System.Windows;
using System.Windows.Automation.Peers;

namespace Bookshelf.Shell.Views
{
	public class AdvancedSearchTermsViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public AdvancedSearchTermsViewAutomationPeer(FrameworkElement control)
			: base(control)
		{

		}

		#region overrides

		protected override string GetClassNameCore()
		{
			return "AdvancedSearchTermsView";
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Pane;
		}

		/// <summary>
		/// Returning false for both keeps the pane out of the automation tree's content and control
		/// views.
		/// </summary>
		protected override bool IsContentElementCore()
		{
			return false;
		}

		protected override bool IsControlElementCore()
		{
			return false;
		}
		#endregion

	}
}
