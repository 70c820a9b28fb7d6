/*
 * Displays a message window whose optional description is built when the DataContext becomes a
 * MessageViewModel and is inserted as the second child of fTextPanel. When the model has links,
 * each numbered placeholder in the description is replaced by the next Hyperlink in list order;
 * otherwise the description is plain text.
 */
namespace Bookshelf.Shell.Views
{
  using System;
  using System.Collections.Generic;
  using System.Text.RegularExpressions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;

  using ViewModels;

  /// <summary>
  /// Interaction logic for MessageView.xaml
  /// </summary>
  public partial class MessageView : Window
  {
    private TextBlock fDescriptionText;

    /// <summary>
    /// Initializes a new instance of the MessageView class.
    /// </summary>
    public MessageView()
    {
      this.InitializeComponent();
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      MessageViewModel vm = this.DataContext as MessageViewModel;
      MessageView mv = sender as MessageView;
      if ((vm == null) || (mv == null))
      {
        return;
      }

      if (vm.HasDescription)
      {
        if (vm.HasDescriptionLinks)
        {
          this.fDescriptionText = this.BuildDescription(vm.Description, vm.DescriptionLinks);
        }
        else
        {
          this.fDescriptionText = new TextBlock();
          this.fDescriptionText.Text = vm.Description;
        }

        this.fDescriptionText.Visibility = vm.HasDescription ? Visibility.Visible : Visibility.Collapsed;
        this.fDescriptionText.TextWrapping = TextWrapping.Wrap;
        this.fDescriptionText.Margin = new Thickness(3);
        // Lets a screen reader move focus to the description; otherwise it is not focusable.
        this.fDescriptionText.Focusable = ScreenReaderStatus.Instance.ScreenReaderPresent;

        this.fTextPanel.Children.Insert(1, this.fDescriptionText);
      }
    }

    private void OnAcceptClick(object sender, RoutedEventArgs e)
    {
      ((MessageViewModel)this.DataContext).Accept();
    }

    private TextBlock BuildDescription(string originalString, List<Hyperlink> links)
    {
      TextBlock textBlock = new TextBlock();
      // Matches and segments come from the same pattern, so text pieces alternate with
      // placeholders; the digits inside the braces are not read.
      MatchCollection mc = Regex.Matches(originalString, "{[0-9]+}");
      string[] segments = Regex.Split(originalString, "{[0-9]+}");
      var count = 0;
      var index = mc[0].Index;
      var linkiter = links.GetEnumerator();
      var matchiter = mc.GetEnumerator();
      var stringiter = segments.GetEnumerator();
      var notdone = stringiter.MoveNext();
      var matchmore = matchiter.MoveNext();
      var linkmore = linkiter.MoveNext();
      // For "Click {0} here": "Click " is added, bringing count to 6, the match index; the link
      // adds 3 to make 9; " here" brings it to 14, the string length, which ends the loop.
      while (notdone || linkmore)
      {
        while (notdone && (count != index))
        {
          textBlock.Inlines.Add(new Run(stringiter.Current.ToString()));
          count += stringiter.Current.ToString().Length;
          notdone = stringiter.MoveNext();
        }

        if (matchmore && linkmore)
        {
          textBlock.Inlines.Add(linkiter.Current);
          count += matchiter.Current.ToString().Length;
          matchmore = matchiter.MoveNext();
          linkmore = linkiter.MoveNext();
        }

        // After the last placeholder is used, index becomes the string length, so the inner loop
        // adds all remaining segments.
        index = (matchmore && linkmore) ? ((Match)matchiter.Current).Index : originalString.Length;

        if ((count == originalString.Length) || (!notdone && !linkmore))
        {
          break;
        }
      }

      return textBlock;
    }
  }
}
