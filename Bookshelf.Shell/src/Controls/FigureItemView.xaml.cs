/*
 * Renders a figure entry's title and caption as highlighted text and holds an image source for it.
 * Assigning Title or Caption, in code or through a binding, stores the value in the WPF property
 * system. The property system then calls the matching static callback, which rebuilds the inlines
 * of fTitle or fCaption from the value's iterator. These rebuilds happen only when a property
 * value changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Interaction logic for FigureItemView.xaml
    /// </summary>
    public partial class FigureItemView : UserControl
    {
        public FigureItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The registered name must match the wrapper property so XAML and bindings can resolve it.
        /// Bindings call SetValue directly and skip the wrapper, so the rendering work sits in the
        /// change callback rather than in the setter.
        /// </summary>
        private static readonly DependencyProperty TitleProperty
            = DependencyProperty.Register("Title", typeof(JalreRio.Core.HighlightedText), typeof(FigureItemView), new PropertyMetadata(OnTitleChanged));

        public JalreRio.Core.HighlightedText Title
        {
            // The getter is protected, so outside code can assign this value but cannot read it
            // back through the wrapper.
            protected get { return (JalreRio.Core.HighlightedText)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        private static readonly DependencyProperty CaptionProperty
            = DependencyProperty.Register("Caption", typeof(JalreRio.Core.HighlightedText), typeof(FigureItemView), new PropertyMetadata(OnCaptionChanged));

        public JalreRio.Core.HighlightedText Caption
        {
            protected get { return (JalreRio.Core.HighlightedText)this.GetValue(CaptionProperty); }
            set { this.SetValue(CaptionProperty, value); }
        }

        private static readonly DependencyProperty ImageSourceProperty
            = DependencyProperty.Register("ImageSource", typeof(System.Windows.Media.ImageSource), typeof(FigureItemView), new PropertyMetadata(OnImageSourceChanged));

        public System.Windows.Media.ImageSource ImageSource
        {
            protected get { return (System.Windows.Media.ImageSource)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the new value differs from the old one by Equals. Changing the
        /// same HighlightedText object after assigning it therefore does not redraw. By this point
        /// the wrapper already returns the new value.
        /// </summary>
        private static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FigureItemView figureItemView = obj as FigureItemView;
            if (figureItemView != null)
            {
                // Clearing first makes each change replace the previous pieces instead of
                // appending to them. A null Title leaves the text empty.
                figureItemView.fTitle.Inlines.Clear();
                if (figureItemView.Title != null)
                {
                    // This sets the weight on the caller's own object, not a copy, before its
                    // pieces are iterated.
                    figureItemView.Title.HighlightWeight = FontWeights.Bold;
                    JalreRio.Core.HighlightedText.HighlightedTextIterator iterator = figureItemView.Title.GetIterator();
                    while (iterator.MoveNext())
                    {
                        figureItemView.fTitle.Inlines.Add(iterator.CurrentText);
                    }
                }
            }
        }

        /// <summary>
        /// Does the same steps as the title callback, for Caption and fCaption.
        /// </summary>
        private static void OnCaptionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FigureItemView figureItemView = obj as FigureItemView;
            if (figureItemView != null)
            {
                figureItemView.fCaption.Inlines.Clear();
                if (figureItemView.Caption != null)
                {
                    figureItemView.Caption.HighlightWeight = FontWeights.Bold;
                    JalreRio.Core.HighlightedText.HighlightedTextIterator iterator = figureItemView.Caption.GetIterator();
                    while (iterator.MoveNext())
                    {
                        figureItemView.fCaption.Inlines.Add(iterator.CurrentText);
                    }
                }
            }
        }

        private static void OnImageSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
