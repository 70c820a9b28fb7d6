using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// A text box for search terms that searches as they change: a change of its text (typed or set) raises Search, Enter
    /// raises it again and Escape clears the text. While it is empty and not focused it shows LabelText. Suggestions are
    /// listed under it while it has the focus; choosing one (click, or Down then Enter) puts it in the box.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent =
            EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(SearchTextBox),
                                        new PropertyMetadata(string.Empty, (d, e) => ((SearchTextBox)d).UpdateLabel()));

        public static readonly DependencyProperty SuggestionsProperty =
            DependencyProperty.Register("Suggestions", typeof(IEnumerable), typeof(SearchTextBox),
                                        new PropertyMetadata(null, (d, e) => ((SearchTextBox)d).OnSuggestionsChanged(e)));

        private readonly TextBlock fLabel;
        private readonly ListBox fSuggestionList;
        private readonly Popup fPopup;

        public SearchTextBox()
        {
            fLabel = new TextBlock { Foreground = SystemColors.GrayTextBrush, Margin = new Thickness(3, 0, 0, 0) };
            fSuggestionList = new ListBox { MaxHeight = 200 };
            fSuggestionList.PreviewMouseLeftButtonUp += (s, e) => ChooseSuggestion();
            fSuggestionList.KeyDown += OnSuggestionListKeyDown;
            fPopup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false, Child = fSuggestionList };
            UpdateLabel();
        }

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public IEnumerable Suggestions
        {
            get { return (IEnumerable)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                fPopup.IsOpen = false;
                RaiseEvent(new RoutedEventArgs(SearchEvent, this));
                e.Handled = true;
            }
            else if (e.Key == Key.Escape && Text.Length > 0)
            {
                Text = string.Empty;
                e.Handled = true;
            }
            else if (e.Key == Key.Down && fPopup.IsOpen)
            {
                fSuggestionList.SelectedIndex = 0;
                fSuggestionList.Focus();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateLabel();
            RaiseEvent(new RoutedEventArgs(SearchEvent, this));
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            UpdateLabel();
            UpdatePopup();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            fLabel.Text = LabelText;
            if (string.IsNullOrEmpty(Text) && !IsKeyboardFocused)
            {
                Background = new VisualBrush(fLabel) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
            }
            else
            {
                ClearValue(BackgroundProperty);
            }
        }

        private void OnSuggestionsChanged(DependencyPropertyChangedEventArgs e)
        {
            INotifyCollectionChanged oldList = e.OldValue as INotifyCollectionChanged;
            if (oldList != null)
            {
                oldList.CollectionChanged -= OnSuggestionListChanged;
            }
            INotifyCollectionChanged newList = e.NewValue as INotifyCollectionChanged;
            if (newList != null)
            {
                newList.CollectionChanged += OnSuggestionListChanged;
            }
            fSuggestionList.ItemsSource = Suggestions;
            UpdatePopup();
        }

        private void OnSuggestionListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdatePopup();
        }

        private void UpdatePopup()
        {
            fPopup.IsOpen = IsKeyboardFocusWithin && fSuggestionList.HasItems;
        }

        private void OnSuggestionListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ChooseSuggestion();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                fPopup.IsOpen = false;
                Focus();
                e.Handled = true;
            }
        }

        private void ChooseSuggestion()
        {
            string suggestion = fSuggestionList.SelectedItem as string;
            fPopup.IsOpen = false;
            Focus();
            if (suggestion != null)
            {
                Text = suggestion;
                CaretIndex = Text.Length;
            }
        }
    }
}
