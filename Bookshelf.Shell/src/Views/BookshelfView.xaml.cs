/*
 * Main bookshelf window logic: it connects the search box, the saved layout and the menu commands
 * to the BookshelfViewModel held in DataContext, and it reacts to events from the aggregator. The
 * constructor hooks DataContextChanged and Loaded. When a BookshelfViewModel becomes the
 * DataContext, its PersistState load and save events are hooked, so the collections column width,
 * the details pane and the list mode can be restored and stored. Loaded wires the search box and
 * subscribes the window to the aggregator, so the Handle methods receive events only after the
 * window has loaded. Most menu commands publish a ShowViewEvent with a ViewKind for other
 * subscribers to act on, and collection selection switches the view model between its welcome,
 * copy content and assets modes.
 */
using Bookshelf.Shell.ViewModels;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bookshelf.Shell.Events;
using Bookshelf.Base;
using Bookshelf.Shell.Controls;
using Caliburn.Micro;
using Bookshelf.Core.Interfaces;
using System.Windows.Threading;
using ToggleSwitch;
using JalreRio.Controls.Data;
using JalreRio.Core;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// Interaction logic for BookshelfView.xaml
	/// </summary>
	public partial class BookshelfView : Window, IHandle<SelectedCollectionChangedEvent>, IHandle<SearchBookshelfEvent>
    {
		private readonly IEventAggregator fEventAggregator;
        private Type fLoadedConverterType = typeof(VisibilityConverter);

        public BookshelfView()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.OnDataContextChanged;
            this.Loaded += this.OnViewLoaded;
			// Resolved after InitializeComponent; OnViewLoaded checks it for null before
			// subscribing.
			this.fEventAggregator = IoC.Get<IEventAggregator>();
        }

        private void DynamicLoadedClass()
        {
            //Load outside assembly dynamically
            ToggleSwitch.HorizontalToggleSwitch hts = new ToggleSwitch.HorizontalToggleSwitch();
        }

        /// <summary>
        /// Delegates to the view model's SetModelForRegister and does nothing when DataContext is
        /// not a BookshelfViewModel.
        /// </summary>
        public void Register()
        {
            BookshelfViewModel viewModel = this.DataContext as BookshelfViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SetModelForRegister();
        }
        void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            // Each Search raised by the box builds fresh terms in OnSearch.
            this.fSearch.Search += OnSearch;
            // Makes WPF run the CanExecute handlers again, such as SearchCanExecute and
            // AllowIfLicensed, so command-bound controls reflect the state once the window is
            // loaded.
            CommandManager.InvalidateRequerySuggested();
            if (this.fEventAggregator != null)
            {
                this.fEventAggregator.Subscribe(this);
            }
        }
        void OnSearch(object sender, RoutedEventArgs e)
        {
            BookshelfViewModel viewModel = this.DataContext as BookshelfViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Only Smart is filled from the box text. Assigning a new terms object to
            // AssetTitles.SearchTerms is what applies the search.
            WSearchTerms terms = new WSearchTerms() { Smart = this.fSearch.Text };
            viewModel.AssetTitles.SearchTerms = terms;
        }
        /// <summary>
        /// Reads e.NewValue, not DataContext, and ignores any value that is not a
        /// BookshelfViewModel. The hooks go on the incoming view model's PersistState.
        /// </summary>
        void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            BookshelfViewModel viewModel = e.NewValue as BookshelfViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.PersistState.LoadStateEvent += OnLoadState;
            viewModel.PersistState.SaveStateEvent += OnSaveState;
        }

        void OnLoadState(Object sender, EventArgs e)
        {
            BookshelfViewModel viewModel = this.DataContext as BookshelfViewModel;
            if (viewModel == null)
            {
                return;
            }

            // The current XAML column width is the fallback, so with no saved "Split1" the width
            // stays as it is; for example a 250 wide column reads back 250. The int cast drops any
            // fraction, and the new GridLength is in pixels.
            int split = viewModel.PersistState.GetIntValue("Split1", (int)this.fCollectionsColumn.Width.Value);
            GridLength width = new GridLength(split);
            this.fCollectionsColumn.Width = width;

            //asset details
            viewModel.AssetDetails.SavedDetailWidth = viewModel.PersistState.GetIntValue("AssetDetailsSplit", 200);
			// Details are shown by default. SavedDetailWidth is set either way (default 200), but
			// DetailWidth is applied only when the pane is visible.
			bool isVisible = viewModel.PersistState.GetBooleanValue("ShowDetails", true);
			viewModel.AssetDetails.IsVisible = isVisible;
			if (isVisible)
            {
                viewModel.AssetDetails.DetailWidth = new GridLength(viewModel.AssetDetails.SavedDetailWidth);
            }

            //asset display as list
			Boolean isList = viewModel.PersistState.GetBooleanValue("ShowTitlesAsList", false);
            // Titles default to the non-list display when nothing is saved.
            viewModel.AssetTitles.IsListView = isList;
        }

        void OnSaveState(Object sender, EventArgs e)
        {
            BookshelfViewModel viewModel = this.DataContext as BookshelfViewModel;
            if (viewModel == null)
            {
                return;
            }

            // A zero width is not saved, so a collapsed column leaves the previous "Split1" in
            // place instead of restoring as zero next time.
            int split = (int)this.fCollectionsColumn.Width.Value;
            if (split > 0)
            {
                viewModel.PersistState.SetValue("Split1", split);
            }
            
            viewModel.PersistState.SetValue("ShowTitlesAsList", viewModel.AssetTitles.IsListView);
            viewModel.PersistState.SetValue("ShowDetails", viewModel.AssetDetails.IsVisible);
            // Stored as an int to match the GetIntValue read in OnLoadState.
            viewModel.PersistState.SetValue("AssetDetailsSplit", (int)viewModel.AssetDetails.SavedDetailWidth);         
        }

        #region Menus

        /// <summary>
        /// Checked each time the File submenu opens, so Recent is disabled while nothing has been
        /// viewed.
        /// </summary>
        void OnFileSubmenuOpened(Object sender, RoutedEventArgs e)
        {
            MenuHelper helper = IoC.Get<MenuHelper>();
            this.fRecentMenu.IsEnabled = helper.HasRecentlyViewed;
        }

        void OnRecentSubmenuOpening(Object sender, RoutedEventArgs e)
        {
            MenuHelper helper = IoC.Get<MenuHelper>();
            // e.Source is the menu item that raised the event. Marking it handled stops the
            // bubbling SubmenuOpened from reaching outer menu handlers.
            helper.PopulateRecentlyViewedMenu(e.Source as MenuItem);
            e.Handled = true;
        }

        void OnHighlightersSubmenuOpening(Object sender, RoutedEventArgs e)
        {
            // Failures while filling the highlighters menu are logged rather than thrown, and the
            // event is marked handled in both cases.
            try
            {
                MenuHelper helper = IoC.Get<MenuHelper>();
                helper.PopulateHighlightersMenu(e.Source as MenuItem);
            }
            catch (Exception exc)
            {
                var logger = IoC.Get<ILogEx>();
                logger.Error(exc);
            }
            e.Handled = true;
        }

        void OnAccountSubmenuOpened(Object sender, RoutedEventArgs e)
        {
            LicenseService licenseService = IoC.Get<LicenseService>();
            // The header is rebuilt on every open from a format resource and the current account.
            this.fShowMyAccount.Header = String.Format(Bookshelf.Shell.Properties.Resources.MyAccountMenu, licenseService.Account);
        }

        /// <summary>
        /// Like most commands below, this publishes a ShowViewEvent for whichever subscriber shows
        /// that view. When the aggregator cannot be resolved, nothing happens.
        /// </summary>
        void OnStoreButtonClick(Object sender, RoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.Store));
            }
        }

        void OnWindowSubmenuOpened(Object sender, RoutedEventArgs e)
        {
            MenuHelper helper = IoC.Get<MenuHelper>();
            helper.PopulateWindowMenu(e.Source as MenuItem); 
            e.Handled = true;
        }

        /// <summary>
        /// Unlike the other handlers, this casts DataContext directly, so it expects a
        /// BookshelfViewModel to be present.
        /// </summary>
        void OnToggleAssetTitlesViewClick(Object sender, RoutedEventArgs e)
        {
            ((BookshelfViewModel)this.DataContext).ToggleAssetTitlesView();
        }

        void OnToggleAssetDetailViewClick(Object sender, RoutedEventArgs e)
        {
            ((BookshelfViewModel)this.DataContext).ToggleAssetDetailView();
        }

        /// <summary>
        /// CanExecute handler for commands that are always available.
        /// </summary>
        void AlwaysCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void ApplicationCommandsClose(Object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            this.Close();
        }

        void ApplicationCommandsHelp(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.Support));
            }
            e.Handled = true;
        }

        void ExitCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            Application.Current.Shutdown();
            e.Handled = true;
        }

        void SearchCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // The search command is enabled only while the search box is enabled.
            e.CanExecute = this.fSearch.IsEnabled;
            e.Handled = true;
        }

        void SearchCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            // With BookshelfDebug on, logs the managed heap size before and after a forced full
            // collection. GetTotalMemory(true) also waits for a collection before it measures. The
            // command's normal effect is only the focus change below.
            WViewerPrefs prefs = IoC.Get<WViewerPrefs>();
            if (prefs != null && prefs.BookshelfDebug)
            {
                var logger = IoC.Get<ILogEx>();
                logger.Light("-----> Memory debug - Before GC.Collect: {0}", new object[] { GC.GetTotalMemory(false) });
                GC.Collect();
                GC.WaitForPendingFinalizers();
                logger.Light("-----> Memory debug - After GC.Collect: {0}", new object[] { GC.GetTotalMemory(true) });
            }
            this.fSearch.Focus();
            e.Handled = true;
        }

        void AdvancedSearchCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            // The dialog is queued on the dispatcher, so it opens after the current command
            // routing finishes; e.Handled is set right away, before the dialog shows. Terms are
            // applied only when the dialog returns true and they are not empty, so an empty
            // accepted search keeps the current one.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                AdvancedSearchViewModel viewModel = IoC.Get<AdvancedSearchViewModel>();

                IWindowManager manager = IoC.Get<IWindowManager>();
                bool? result = manager.ShowDialog(viewModel);
                if (result == true)
                {
                    BookshelfViewModel bookshelf = this.DataContext as BookshelfViewModel;
                    if (bookshelf != null && !viewModel.SearchTerms.IsEmpty())
                    {
                        bookshelf.AssetTitles.SearchTerms = viewModel.SearchTerms;
                    }
                }
            }));
            e.Handled = true;
        }

        void AboutCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.AboutDialog));
            }
            e.Handled = true;
        }

        /// <summary>
        /// License-gated commands are enabled only while a LicenseService resolves and reports
        /// Licensed. This is checked again on every requery.
        /// </summary>
        void AllowIfLicensed(Object sender, CanExecuteRoutedEventArgs e)
        {
            LicenseService license = IoC.Get<LicenseService>();
            e.CanExecute = (license != null && license.Licensed);
        }

        void SubscribeCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.SubscribeDialog));
            }
            e.Handled = true;
        }

        void ShowPreferencesCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.PreferencesDialog));
            }
            e.Handled = true;
        }

        void ShowActivityListExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.ActivityList));
            }
            e.Handled = true;
        }

        void ShowDebugOptionsExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.DebugDialog));
            }
            e.Handled = true;
        }

        void ToggleFullScreenExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                // The event carries this window, so the receiver knows which window to toggle.
                eventAggregator.Publish(new FullScreenToggleEvent(this));
            }
            e.Handled = true;
        }

        void ShowMyAccountExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.MyAccount));
            }
            e.Handled = true;
        }

        void SignOutExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            // Sign out asks for confirmation first with a warning message dialog, and SignOutEvent
            // is published only when the user accepts. e.Handled is set only on acceptance, so a
            // cancelled command stays unhandled.
            MessageViewModel message = IoC.Get<MessageViewModel>();
            if (message != null)
            {
                message.DisplayName = Bookshelf.Shell.Properties.Resources.SignOutHeader;
                message.Description = Bookshelf.Shell.Properties.Resources.SignOutWarning;
                message.AcceptText  = Bookshelf.Shell.Properties.Resources.OK;
                message.CancelText  = Bookshelf.Shell.Properties.Resources.Cancel;
                message.Image       = IoC.Get<ImageResource>().WarningImage;
                message.ImageAltText= Bookshelf.Shell.Properties.Resources.WarningIcon;

                IWindowManager manager = IoC.Get<IWindowManager>();
                bool? result = manager.ShowDialog(message);
                if (result == true)
                {
                    IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
                    SignOutEvent signOut = new SignOutEvent();
                    if (eventAggregator != null && signOut != null)
                    {
                        eventAggregator.Publish(signOut);
                    }
                    e.Handled = true;
                }
            }
        }

        void ShowSendFeedbackExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.SendFeedback));
            }
            e.Handled = true;
        }

        void CheckForSoftwareUpdatesExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                // Publishes a version check event instead of a ShowViewEvent.
                eventAggregator.Publish(new BookshelfVersionCheckEvent(true));
            }
            e.Handled = true;
        }

        void ShowQuickLookupExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new ShowViewEvent(ViewKind.TermsQuickLookup));
            }
            e.Handled = true;
        }
        #endregion

        #region IHandle
        /// <summary>
        /// Chooses one of three modes for the selected collection: welcome, copy content, or assets
        /// filtered by that collection. A null item only clears the category filter and leaves the
        /// mode and the search box unchanged.
        /// </summary>
        public void Handle(SelectedCollectionChangedEvent message)
        {
            BookshelfViewModel viewModel = this.DataContext as BookshelfViewModel;
            if (viewModel == null)
            {
                return;
            }

            CollectionItemViewModel item = message.Item;
            if (item != null)
            {
                // The list holds the item's Data, not the item view model, and feeds both
                // CopyContent.SetCategory and SetCategories.
                ArrayList selected = new ArrayList { item.Data };
                // Welcome is tested first, so CopyContent.SetCategory is called only for other
                // collections. Its true result both picks the copy content branch and has already
                // set the category.
                if (item.IsWelcomeCollection == true)
                {
                    this.fSearch.LabelText = Bookshelf.Shell.Properties.Resources.Search;
                    this.fSearch.Text = String.Empty;
                    viewModel.AssetTitles.SetCategories(null);
                    viewModel.SetModelForWelcome();
					
                } //if not welcome collection, but is a collection to support copy content, handle as copy content
                else if (viewModel.CopyContent.SetCategory(selected) == true) 
                {
                    this.fSearch.LabelText = Bookshelf.Shell.Properties.Resources.Search;
                    this.fSearch.Text = String.Empty;
                    viewModel.AssetTitles.SetCategories(null);
                    viewModel.SetModelForCopyContent();
                }
                else
                {
					// In asset mode the search label names the selected collection, which shows
					// that searches are limited to it.
					this.fSearch.LabelText = String.Format(Bookshelf.Shell.Properties.Resources.SearchCategoryContextText, item.Title);
                    this.fSearch.Text = String.Empty;
                    viewModel.AssetTitles.SetCategories(selected);
                    viewModel.SetModelForAssets();                    
                }
            }
            else
            {
                viewModel.AssetTitles.SetCategories(null);
            }
        }

        public void Handle(SearchBookshelfEvent message)
        { 
            // Only the Smart part of the received terms is copied into the search box; other
            // fields of the terms are not shown.
            this.fSearch.Text = message.Terms.Smart;
        }
        #endregion      
    }
}
