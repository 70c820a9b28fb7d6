using System.Windows;
using System.Windows.Controls;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for EulaView.xaml
    /// </summary>
    public partial class EulaView : Window
    {
        public EulaView()
        {
            InitializeComponent();
            Loaded += EulaView_Loaded;
        }

        private void EulaView_Loaded(object sender, RoutedEventArgs e)
        {
            fRTB.Focus();
        }


        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            fRTB.IsReadOnlyCaretVisible = true;
            fRTB.CaretPosition = fRTB.CaretPosition.DocumentStart;
        }
    }
}
