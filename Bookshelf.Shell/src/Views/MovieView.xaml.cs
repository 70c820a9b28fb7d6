using System.Windows;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class MovieView
    {
        public MovieView()
        {
            InitializeComponent();
        }

        private void OnToggleCaptionClick(object sender, RoutedEventArgs e)
        {
            ((MovieViewModel)DataContext).ToggleCaption();
        }
    }
}
