/*
 * Holds one print preview page: its index, its label text and its image address. The image is
 * loaded from that address when the object is built.
 */
using System;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class PreviewPageViewModel : PropertyChangedBase
    {
        public PreviewPageViewModel(int index, string text, String pageUrl)
        {
            this.PageIndex = index;
            this.PageText = text;
            this.PageUrl = pageUrl;

            // BitmapImage needs UriSource set between BeginInit and EndInit. A pageUrl that is not
            // an absolute URI makes the Uri constructor throw.
            var bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(pageUrl);
            bitmap.EndInit();
            this.PageSource = bitmap;
        }

        public int PageIndex { get; private set; }
        public string PageText { get; private set; }
        public String PageUrl { get; private set; }
        public System.Windows.Media.ImageSource PageSource { get; private set; }
    }
}
