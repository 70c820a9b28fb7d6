/*
 * Code-behind whose only logic forwards the accept button's click to the AdvancedSearchViewModel
 * held in DataContext, by calling its Accept method.
 */
using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// Advanced Search View Interaction Logic
	/// </summary>
	public partial class AdvancedSearchView
	{
		public AdvancedSearchView()
		{
			this.InitializeComponent();
		}

		private void OnAcceptClick(object sender, RoutedEventArgs e)
		{
			((AdvancedSearchViewModel)DataContext).Accept();
		}
	}
}
