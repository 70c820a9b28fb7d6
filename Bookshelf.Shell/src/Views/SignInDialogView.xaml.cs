using System.Windows;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for SignInDialogView.xaml
    /// </summary>
    public partial class SignInDialogView
    {
        public SignInDialogView()
        {
            // Loads the XAML markup; named elements are null before this call.
            InitializeComponent();
        }
    }
}
