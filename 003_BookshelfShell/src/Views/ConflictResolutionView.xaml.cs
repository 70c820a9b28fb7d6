using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Automation;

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
    }
}
