using System.Windows;
using System.Windows.Controls;

namespace Bookshelf.Shell.Views
{
    public partial class ColorSelectionView : Window
    {
        public ColorSelectionView()
        {
            InitializeComponent();
        }
    }
}
