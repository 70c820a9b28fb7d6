/*
 * Code-behind that passes its two button clicks, transfer highlights and accept, to the
 * RemoveHighlighterViewModel in DataContext. Both handlers cast DataContext directly, so it must
 * hold that view model when a click arrives.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Shell.ClassExtensions;
using Bookshelf.Shell.Properties;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for RemoveHighlighterView.xaml
    /// </summary>
    public partial class RemoveHighlighterView
    {
        public RemoveHighlighterView()
        {
            InitializeComponent();
        }

        private void OnTransferHighlightsClick(object sender, RoutedEventArgs e)
        {
            ((RemoveHighlighterViewModel)DataContext).TransferHighlights();
        }

        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            ((RemoveHighlighterViewModel)DataContext).Accept();
        }
    }
}
