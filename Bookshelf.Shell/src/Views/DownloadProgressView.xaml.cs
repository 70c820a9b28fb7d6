/*
 * Code-behind for the download progress window. Its download and cancel buttons forward to the
 * DownloadProgressViewModel in DataContext, and a change of visibility forces a layout pass.
 */
using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class DownloadProgressView : Window
    {
        public DownloadProgressView()
        {
            InitializeComponent();
        }

        private void OnExecuteDownloadClick(object sender, RoutedEventArgs e)
        {
            ((DownloadProgressViewModel)DataContext).ExecuteDownload();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ((DownloadProgressViewModel)DataContext).Cancel();
        }

        public void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Measures and arranges the window at once rather than waiting for the next dispatcher
            // layout pass.
            this.UpdateLayout();
        }
    }
}
