namespace Bookshelf.Shell.Views
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using Caliburn.Micro;

  using Bookshelf.Shell.Events;
  using Bookshelf.Shell.Forms;
  using Bookshelf.Shell.ViewModels;

  /// <summary>
  /// Interaction logic for ImageView.xaml
  /// </summary>
  public partial class ImageView : Window
  {
    /// <summary>
    /// Initializes a new instance of the ImageView class.
    /// </summary>
    public ImageView()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Provides the can-execute handling for commands that are always enabled.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void AlwaysCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    /// <summary>
    /// Provides the command event handling for the Print command.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void PrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = (PrintManager.PrinterValid);
      e.Handled = true;
    }

    /// <summary>
    /// Provides the command event handling for the close command
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void ApplicationCommandsClose(object sender, ExecutedRoutedEventArgs e)
    {
      e.Handled = true;
      this.Close();
    }

    /// <summary>
    /// Provides the command event handling for the exit command
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void ExitCommandExecute(object sender, ExecutedRoutedEventArgs e)
    {
      Application.Current.Shutdown();
      e.Handled = true;
    }

    /// <summary>
    /// Provides the command event handling for the preferences command
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void ShowPreferencesCommandExecute(object sender, ExecutedRoutedEventArgs e)
    {
      IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
      if (eventAggregator != null)
      {
        eventAggregator.Publish(new ShowViewEvent(ViewKind.PreferencesDialog));
      }

      e.Handled = true;
    }

    /// <summary>
    /// Provides the command event handling for the full screen toggle command.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void ToggleFullScreenExecute(object sender, ExecutedRoutedEventArgs e)
    {
      IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
      if (eventAggregator != null)
      {
        eventAggregator.Publish(new FullScreenToggleEvent(this));
      }

      e.Handled = true;
    }

    /// <summary>
    /// Provides the command event handling for the help command.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void ApplicationCommandsHelp(object sender, ExecutedRoutedEventArgs e)
    {
      IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
      if (eventAggregator != null)
      {
        eventAggregator.Publish(new ShowViewEvent(ViewKind.Support));
      }

      e.Handled = true;
    }

    /// <summary>
    /// Provides the command event handling for the about command
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The arguments for the event.</param>
    protected void AboutCommandExecute(object sender, ExecutedRoutedEventArgs e)
    {
      IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
      if (eventAggregator != null)
      {
        eventAggregator.Publish(new ShowViewEvent(ViewKind.AboutDialog));
      }

      e.Handled = true;
    }

    private void OnRecentSubmenuOpening(object sender, RoutedEventArgs e)
    {
      MenuHelper menuHelper = IoC.Get<MenuHelper>();
      menuHelper.PopulateRecentlyViewedMenu(e.Source as MenuItem);

      e.Handled = true;
    }

    #region Edit Menu (Commands)
    private void CopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      bool isEnabled = false;
      ImageViewModel vm = this.DataContext as ImageViewModel;
      if (vm != null)
      {
        isEnabled = (vm.Image != null);
      }

      e.CanExecute = isEnabled;
    }

    private void ApplicationCommandsCopy(object sender, ExecutedRoutedEventArgs e)
    {
      ImageViewModel vm = this.DataContext as ImageViewModel;
      if (vm != null)
      {
        vm.CopyImageToClipboard();
      }
    }
    #endregion

    #region View Menu (Commands)
    private void ViewToolbarExecute(object sender, ExecutedRoutedEventArgs e)
    {
      ImageViewModel vm = this.DataContext as ImageViewModel;
      if (vm != null)
      {
        vm.ShowToolbar = !vm.ShowToolbar;
      }
    }
    #endregion

    #region Window Menu (Commands)
    private void OnWindowSubmenuOpened(object sender, RoutedEventArgs e)
    {
      MenuHelper menuHelper = IoC.Get<MenuHelper>();
      menuHelper.PopulateWindowMenu(e.Source as MenuItem);

      e.Handled = true;
    }

    private void ShowBookshelfExecute(object sender, ExecutedRoutedEventArgs e)
    {
      IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
      if (eventAggregator != null)
      {
        eventAggregator.Publish(new ShowViewEvent(ViewKind.Bookshelf));
      }

      e.Handled = true;
    }
    #endregion

    #region Toolbar
    private void OnZoomInClick(object sender, RoutedEventArgs e)
    {
      ((ImageViewModel)this.DataContext).ZoomIn();
    }

    private void OnZoomOutClick(object sender, RoutedEventArgs e)
    {
      ((ImageViewModel)this.DataContext).ZoomOut();
    }

    private void OnZoomToFitClick(object sender, RoutedEventArgs e)
    {
      ((ImageViewModel)this.DataContext).ZoomToFit();
    }

    private void OnActualSizeClick(object sender, RoutedEventArgs e)
    {
      ((ImageViewModel)this.DataContext).ActualSize();
    }

    private void OnToggleCaptionClick(object sender, RoutedEventArgs e)
    {
      ((ImageViewModel)this.DataContext).ToggleCaption();
    }
    #endregion

    #region TOC Menu (Commands)
    private void ShowQuickLookupExecute(object sender, ExecutedRoutedEventArgs e)
    {
      IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
      if (eventAggregator != null)
      {
        eventAggregator.Publish(new ShowViewEvent(ViewKind.TermsQuickLookup));
      }

      e.Handled = true;
    }
    #endregion

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      base.OnPreviewKeyDown(e);

      ImageViewModel vm = this.DataContext as ImageViewModel;
      if (vm == null)
      {
        return;
      }

      if ((e.Key == Key.OemMinus) ||
        (e.Key == Key.Subtract))
      {
        vm.ZoomOut();
        e.Handled = true;
      }
      else if ((e.Key == Key.OemPlus) && (e.KeyboardDevice.Modifiers == ModifierKeys.Shift) ||
         (e.Key == Key.Add))
      {
        vm.ZoomIn();
        e.Handled = true;
      }
      else if (e.Key == Key.OemPlus)
      {
        vm.ActualSize();
        e.Handled = true;
      }
    }
  }
}
