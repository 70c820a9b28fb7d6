using System.Windows;

namespace Bookshelf.Shell.Views
{
    public partial class DownloadProgressView : Window
    {
        public DownloadProgressView()
        {
            InitializeComponent();
        }

        public void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            this.UpdateLayout();
        }
    }
}
