using System.Windows;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// A page of the print preview; the chooser sets IsVisible as the page scrolls into or out of view, and only a
    /// visible page draws its picture.
    /// </summary>
    public partial class PreviewPageView
    {
        public PreviewPageView()
        {
            InitializeComponent();
        }

        public new bool IsVisible
        {
            get { return fImage.Visibility == Visibility.Visible; }
            set { fImage.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }
    }
}
