/*
 * Code-behind that passes subscribe and cancel clicks to the SubscribeViewModel in DataContext.
 * Each handler casts DataContext directly, so that view model must be set before either button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Shell.ClassExtensions;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for SubscribeView.xaml
    /// </summary>
    public partial class SubscribeView
    {
        public SubscribeView()
        {
            InitializeComponent();
        }

        private void OnSubscribeClick(object sender, RoutedEventArgs e)
        {
            ((SubscribeViewModel)DataContext).Subscribe();
        }

        private void OnSubscribeCancelClick(object sender, RoutedEventArgs e)
        {
            ((SubscribeViewModel)DataContext).SubscribeCancel();
        }
    }
}
