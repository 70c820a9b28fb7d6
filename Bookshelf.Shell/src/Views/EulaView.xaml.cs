/*
 * Shows RTF licence text from an EulaViewModel in a rich text box, gives that box focus once the
 * window has loaded, and passes the accept click to the view model. The RTF string is encoded as
 * UTF-8 into a memory stream and loaded over the whole document, replacing any existing content.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Bookshelf.Shell.ViewModels;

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

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as EulaViewModel;
            // A missing model or a null or empty RTF string leaves the document unchanged.
            if (vm == null || string.IsNullOrEmpty(vm.EulaRtf))
            {
                return;
            }
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(vm.EulaRtf)))
            {
                new TextRange(fRTB.Document.ContentStart, fRTB.Document.ContentEnd).Load(stream, DataFormats.Rtf);
            }
        }

        private void OnAcceptEulaClick(object sender, RoutedEventArgs e)
        {
            ((EulaViewModel)DataContext).AcceptEula();
        }


        /// <summary>
        /// Runs after every text change, including the RTF load, so the caret is made visible and
        /// moved back to the start of the document.
        /// </summary>
        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            fRTB.IsReadOnlyCaretVisible = true;
            fRTB.CaretPosition = fRTB.CaretPosition.DocumentStart;
        }
    }
}
