/*
 * Renders a figure's title as highlighted text and holds an image source for it. Assigning Title,
 * directly or by binding, makes the property system call OnTitleChanged. That callback clears
 * fTitle and refills it with the pieces the value's iterator yields.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Interaction logic for FigureView.xaml
    /// </summary>
    public partial class FigureView : UserControl
    {
        public FigureView()
        {
            InitializeComponent();
        }

        private static readonly DependencyProperty TitleProperty
            = DependencyProperty.Register("Title", typeof(JalreRio.Core.HighlightedText), typeof(FigureView), new PropertyMetadata(OnTitleChanged));

        public JalreRio.Core.HighlightedText Title
        {
            // The getter is protected, so outside code can set the title but cannot read it back
            // through the wrapper.
            protected get { return (JalreRio.Core.HighlightedText)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        private static readonly DependencyProperty ImageSourceProperty
            = DependencyProperty.Register("ImageSource", typeof(System.Windows.Media.ImageSource), typeof(FigureView), new PropertyMetadata(OnImageSourceChanged));

        public System.Windows.Media.ImageSource ImageSource
        {
            protected get { return (System.Windows.Media.ImageSource)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }

        private static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FigureView figureView = obj as FigureView;
            if (figureView != null)
            {
                // Without this Clear, each new title would be appended after the old one. When the
                // value is null, the title stays blank.
                figureView.fTitle.Inlines.Clear();
                if (figureView.Title != null)
                {
                    // This changes the assigned HighlightedText object itself, so any other holder
                    // of it also sees the bold weight.
                    figureView.Title.HighlightWeight = FontWeights.Bold;
                    JalreRio.Core.HighlightedText.HighlightedTextIterator iterator = figureView.Title.GetIterator();
                    while (iterator.MoveNext())
                    {
                        figureView.fTitle.Inlines.Add(iterator.CurrentText);
                    }
                }
            }
        }

        private static void OnImageSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
