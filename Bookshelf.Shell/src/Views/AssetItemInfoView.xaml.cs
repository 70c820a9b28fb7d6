/*
 * Code-behind for the asset info view; its copy-URL button calls the info view model set as
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Base;
using Bookshelf.Shell.ViewModels;
using Bookshelf.Shell.Controls;

namespace Bookshelf.Shell.Views
{
	public partial class AssetItemInfoView
	{
		#region constructor

		public AssetItemInfoView()
		{
			InitializeComponent();
		}

		#endregion

		private void OnCopyUrlClick(object sender, RoutedEventArgs e)
		{
			((AssetItemInfoViewModel)DataContext).CopyUrl();
		}
	}
}
