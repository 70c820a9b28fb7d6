using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class CaptchaView
    {
        public CaptchaView()
        {
            InitializeComponent();
        }

        private void OnResponseChanged(object sender, bool isResponseCorrect)
        {
            ((CaptchaViewModel)DataContext).OnResponseChanged(sender, isResponseCorrect);
        }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            ((CaptchaViewModel)DataContext).Continue();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ((CaptchaViewModel)DataContext).Cancel();
        }
    }
}
