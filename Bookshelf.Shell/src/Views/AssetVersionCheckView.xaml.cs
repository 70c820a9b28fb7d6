/*
 * Code-behind for the version check view; its download and cancel buttons call the matching
 * methods on the version check view model set as DataContext.
 */
using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	public partial class AssetVersionCheckView
	{
		#region constructor

		public AssetVersionCheckView()
		{
			InitializeComponent();
		}

		#endregion

		private void OnDownloadAssetClick(object sender, RoutedEventArgs e)
		{
			((AssetVersionCheckViewModel)DataContext).DownloadAsset();
		}

		private void OnCancelCheckClick(object sender, RoutedEventArgs e)
		{
			((AssetVersionCheckViewModel)DataContext).CancelCheck();
		}
	}
}
