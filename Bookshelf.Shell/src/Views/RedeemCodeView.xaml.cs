using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// RedeemCodeView.xaml.cs -- implementation of RedeemCodeView and supporting member classes.
	/// </summary>
	public partial class RedeemCodeView
	{
		public RedeemCodeView()
		{
			this.InitializeComponent();
			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			fTextBox.Focus();
		}

		private void OnSubmitClick(object sender, RoutedEventArgs e)
		{
			// the code as typed, also when Enter pressed the button
			fTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			((RedeemCodeViewModel)DataContext).Submit();
		}

		private void OnRedeemCancelClick(object sender, RoutedEventArgs e)
		{
			((RedeemCodeViewModel)DataContext).RedeemCancel();
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new RedeemCodeViewAutomationPeer(this);
		}
	}

	/// <summary>
	/// RedeemCodeView accessibility support. Customized to enable
	/// automated testing.
	/// </summary>
	public class RedeemCodeViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public RedeemCodeViewAutomationPeer(FrameworkElement control)
			: base(control)
		{
		}

		protected override string GetClassNameCore()
		{
			return "ActivateContentView";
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
