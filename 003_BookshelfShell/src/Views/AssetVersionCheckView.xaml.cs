using System.Windows;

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
	}
}
