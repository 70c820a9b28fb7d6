/*
 * Displays one highlighted-text value. Setting Text triggers OnTextChanged, which empties
 * fTextBlock, sets the value's highlight weight to bold and adds each piece from the value's
 * iterator.
 */
using System.Windows;
using System.Windows.Controls;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Interaction logic for LevelItemView.xaml
    /// </summary>
    public partial class LevelItemView : UserControl
    {
        public LevelItemView()
        {
            InitializeComponent();
        }

        private static readonly DependencyProperty TextProperty
            = DependencyProperty.Register("Text", typeof(JalreRio.Core.HighlightedText), typeof(LevelItemView), new PropertyMetadata(OnTextChanged));

        public JalreRio.Core.HighlightedText Text
        {
            // This getter is public, so other code can read back the current value.
            get { return (JalreRio.Core.HighlightedText)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            LevelItemView levelItemView = obj as LevelItemView;
            if (levelItemView != null)
            {
                // Clearing happens before the null check, so assigning null blanks the text rather
                // than keeping the old pieces.
                levelItemView.fTextBlock.Inlines.Clear();
                if (levelItemView.Text != null)
                {
                    levelItemView.Text.HighlightWeight = FontWeights.Bold;
                    JalreRio.Core.HighlightedText.HighlightedTextIterator iterator = levelItemView.Text.GetIterator();
                    while (iterator.MoveNext())
                    {
                        levelItemView.fTextBlock.Inlines.Add(iterator.CurrentText);
                    }
                }
            }
        }
    }
}
