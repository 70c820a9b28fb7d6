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
    }
}
