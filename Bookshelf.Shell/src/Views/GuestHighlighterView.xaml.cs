/*
 * Code-behind whose only handler sends an unsubscribe click to the GuestHighlighterViewModel in
 * DataContext; the direct cast needs DataContext to be that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for GuestHighlighterView.xaml
    /// </summary>
    public partial class GuestHighlighterView
    {
        public GuestHighlighterView()
        {
            InitializeComponent();
        }

        private void OnUnsubscribeClick(object sender, RoutedEventArgs e)
        {
            ((GuestHighlighterViewModel)DataContext).Unsubscribe();
        }
    }
}
