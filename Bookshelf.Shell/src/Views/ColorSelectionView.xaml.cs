/*
 * Code-behind for the color selection window. Its OK and Cancel buttons forward to OKClose and
 * Cancel on the ColorSelectionViewModel in DataContext, and the window sets no result itself.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class ColorSelectionView : Window
    {
        public ColorSelectionView()
        {
            InitializeComponent();
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            ((ColorSelectionViewModel)DataContext).OKClose();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ((ColorSelectionViewModel)DataContext).Cancel();
        }
    }
}
