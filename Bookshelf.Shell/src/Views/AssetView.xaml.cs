namespace Bookshelf.Shell.Views
{
    public partial class AssetView
    {
        public AssetView()
        {
            InitializeComponent();
        }
    }
}
