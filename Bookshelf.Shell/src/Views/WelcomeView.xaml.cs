/*
 * Welcome sign-in control that, once loaded, asks its nested sign-in view to focus its text box,
 * and supplies a pane-type automation peer.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// Interaction logic for WelcomeSignInView.xaml
	/// </summary>
	public partial class WelcomeSignInView : UserControl
	{
		public WelcomeSignInView()
		{
			InitializeComponent();
			// Focus is set on Loaded because before then the control is not in a visual tree and
			// cannot take keyboard focus.
			Loaded += OnViewLoaded;
		}

		private void OnViewLoaded(object sender, RoutedEventArgs e)
		{
			fSignInView.SetFocusedTextbox();
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new WelcomeSignInViewAutomationPeer(this);
		}
	}

	/// <summary>
	/// Reports the class name "WelcomeSignInView" and the Pane type. It returns false for both
	/// content and control element, so the automation tree's content and control views skip it.
	/// </summary>
	public class WelcomeSignInViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public WelcomeSignInViewAutomationPeer(WelcomeSignInView control) : base(control)
		{
		}

		protected override string GetClassNameCore()
		{
			return "WelcomeSignInView";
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
