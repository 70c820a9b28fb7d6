using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class CrashReportView
    {
        public CrashReportView()
        {
            InitializeComponent();
        }

        private void OnSendReportClick(object sender, RoutedEventArgs e)
        {
            ((CrashReportViewModel)DataContext).SendReport();
        }
    }
}
