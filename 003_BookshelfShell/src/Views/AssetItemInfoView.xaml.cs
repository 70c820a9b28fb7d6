using System.Windows;
using System.Windows.Controls;
using Bookshelf.Base;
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
	}
}
