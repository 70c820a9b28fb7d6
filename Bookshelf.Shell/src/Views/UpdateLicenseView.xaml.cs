using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class UpdateLicenseView
    {
        public UpdateLicenseView()
        {
            InitializeComponent();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ((UpdateLicenseViewModel)DataContext).Cancel();
        }
    }
}
