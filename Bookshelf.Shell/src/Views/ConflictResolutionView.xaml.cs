/*
 * Code-behind for the conflict resolution window. Its two button handlers forward to
 * ProcessConflict and Previous on the ConflictResolutionViewModel in DataContext. That view model
 * must be set before either button is clicked, because the cast is unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for ConflictResolutionView.xaml
    /// </summary>
    public partial class ConflictResolutionView : Window
    {
        public ConflictResolutionView()
        {
            InitializeComponent();
        }

        private void OnProcessConflictClick(object sender, RoutedEventArgs e)
        {
            ((ConflictResolutionViewModel)DataContext).ProcessConflict();
        }

        private void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            ((ConflictResolutionViewModel)DataContext).Previous();
        }
    }
}
