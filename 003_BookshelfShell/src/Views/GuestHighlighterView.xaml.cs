using System.Windows;
using System.Windows.Controls;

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
    }
}
