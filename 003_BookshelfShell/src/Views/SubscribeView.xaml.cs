using System.Windows;
using System.Windows.Controls;
using Bookshelf.Shell.ClassExtensions;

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
    }
}
