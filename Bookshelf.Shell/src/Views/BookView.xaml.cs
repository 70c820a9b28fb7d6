/*
 * Code-behind for the book reading window, holding the handlers for its commands and clicks. Each
 * handler acts on the window itself, calls the BookViewModel held in DataContext, or publishes a
 * ShowViewEvent or FullScreenToggleEvent through the Caliburn.Micro event aggregator from IoC, so
 * other parts of the shell open the view asked for. Menu handlers refresh their items each time a
 * menu opens. Resize handlers pass the window's current size to the EPUB view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Automation;
using Microsoft.Win32;
using Bookshelf.Base;
using Bookshelf.Core;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Forms;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Views
{
    public partial class BookView : Window
    {
        public BookView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reports every command bound to it as executable and leaves e.Handled untouched.
        /// </summary>
        protected void AlwaysCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
           e.CanExecute = true;
        }

        /// <summary>
        /// Enables printing only while PrintManager.PrinterValid is true. Marking the event handled
        /// stops it routing further, so no enclosing binding can replace this answer.
        /// </summary>
        protected void PrintCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
           e.CanExecute = PrintManager.PrinterValid;
           e.Handled = true;
        }

        /// <summary>
        /// Closes only this window, whereas ExitCommandExecute ends the whole application.
        /// </summary>
        protected void ApplicationCommandsClose(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Close();
        }
      
        /// <summary>
        /// Application.Shutdown ends the application and closes every window, not just this one.
        /// </summary>
        protected void ExitCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Application.Current.Shutdown();
            e.Handled = true;
        }

        /// <summary>
        /// Opening the dialog is left to whatever handles ShowViewEvent. If IoC yields no
        /// aggregator, nothing opens, but the command is still marked handled so it does not route
        /// on.
        /// </summary>
        protected void ShowPreferencesCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator events = IoC.Get<IEventAggregator>();
            if (events != null)
            {
                events.Publish(new ShowViewEvent(ViewKind.PreferencesDialog));
            }

            e.Handled = true;
        }

        /// <summary>
        /// The event carries this window, so its handler acts on this window rather than on some
        /// other open one.
        /// </summary>
        protected void ToggleFullScreenExecute(object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator events = IoC.Get<IEventAggregator>();
            if (events != null)
            {
               events.Publish(new FullScreenToggleEvent(this));
            }

            e.Handled = true;
        }

        /// <summary>
        /// This handler and the click handlers below cast DataContext straight to BookViewModel, so
        /// a BookViewModel must be set. A null or other DataContext throws here, unlike
        /// OnBookSubmenuOpened and the resize handlers, which skip that case.
        /// </summary>
        private void ViewToolbarExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((BookViewModel)DataContext).ToggleToolbar();
            e.Handled = true;
        }

        private void OnToggleNavigationClick(object sender, RoutedEventArgs e)
        {
            ((BookViewModel)DataContext).ToggleNavigation();
        }

        private void OnToggleCoverClick(object sender, RoutedEventArgs e)
        {
            ((BookViewModel)DataContext).ToggleCover();
        }

        private void OnTogglePanModeClick(object sender, RoutedEventArgs e)
        {
            ((BookViewModel)DataContext).TogglePanMode();
        }

        private void OnContinuousViewClick(object sender, RoutedEventArgs e)
        {
            ((BookViewModel)DataContext).ContinuousView();
        }

        private void OnSinglePageViewClick(object sender, RoutedEventArgs e)
        {
            ((BookViewModel)DataContext).SinglePageView();
        }

        private void OnFacingPagesViewClick(object sender, RoutedEventArgs e)
        {
            ((BookViewModel)DataContext).FacingPagesView();
        }

        protected void ApplicationCommandsHelp(object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator events = IoC.Get<IEventAggregator>();
            if (events != null)
            {
                events.Publish(new ShowViewEvent(ViewKind.Support));
            }
            
            e.Handled = true;
        }

        protected void AboutCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator events = IoC.Get<IEventAggregator>();
            if (events != null)
            {
                events.Publish(new ShowViewEvent(ViewKind.AboutDialog));
            }

            e.Handled = true;
        }

        /// <summary>
        /// e.Source is the MenuItem whose submenu is opening, and a null is passed if it is not a
        /// MenuItem. The recent list is rebuilt on every opening, and marking the event handled
        /// keeps enclosing menu items from reacting to it.
        /// </summary>
        private void OnRecentSubmenuOpening(object sender, RoutedEventArgs e)
        {
            MenuHelper helper = IoC.Get<MenuHelper>();
            helper.PopulateRecentlyViewedMenu(e.Source as System.Windows.Controls.MenuItem);
            e.Handled = true;
        }

        /// <summary>
        /// Rebuilds the window list each time the submenu opens, in the same way as the recent
        /// menu.
        /// </summary>
        private void OnWindowSubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuHelper helper = IoC.Get<MenuHelper>();
            helper.PopulateWindowMenu(e.Source as System.Windows.Controls.MenuItem);
            e.Handled = true;
        }

        // Quick-Lookup
        private void ShowQuickLookupExecute(object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator events = IoC.Get<IEventAggregator>();
            if (events != null)
            {
                events.Publish(new ShowViewEvent(ViewKind.TermsQuickLookup));
            }
            e.Handled = true;
        }

        private void ShowBookshelfExecute(object sender, ExecutedRoutedEventArgs e)
        {
            IEventAggregator events = IoC.Get<IEventAggregator>();
            if (events != null)
            {
                events.Publish(new ShowViewEvent(ViewKind.Bookshelf));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Does the same as ShowBookshelfExecute for the toolbar button, but without e.Handled
        /// because a click is not a command.
        /// </summary>
        private void OnToolbarBookshelfButtonClick(object sender, RoutedEventArgs e)
        {
            IEventAggregator events = IoC.Get<IEventAggregator>();
            if (events != null)
            {
                events.Publish(new ShowViewEvent(ViewKind.Bookshelf));
            }
        }

        /// <summary>
        /// Re-syncs check marks each time the menu opens. Of the four sort items, at most one gets
        /// checked: for example, kLastModified checks only fLastModifiedMI. Without a
        /// BookViewModel, the sort items keep their previous state.
        /// </summary>
        private void OnBookSubmenuOpened(object sender, RoutedEventArgs e)
        {
            fFastHighlightsMI.IsChecked = fContentView.IsFastHighlightMode();

            BookViewModel vm = this.DataContext as BookViewModel;
            if (vm != null)
            {
               NotesSort notesSort = vm.NotesListViewModel.NotesSortOrder;
               fBookOrderMI.IsChecked = notesSort == NotesSort.kBookSequence;
               fLastModifiedMI.IsChecked = notesSort == NotesSort.kLastModified;
               fHighlightOrderMI.IsChecked = notesSort == NotesSort.kHighlighter;
               fNoteOrderMI.IsChecked = notesSort == NotesSort.kNote;
            }
        }

        /// <summary>
        /// Each resize stage forwards the window's ActualWidth and ActualHeight only for EPUB
        /// books. Other book types and a missing view model are ignored.
        /// </summary>
        private void OnBeforeResize(object sender, EventArgs e)
        {
            BookViewModel vm = this.DataContext as BookViewModel;
            if (vm != null && vm.IsEPUBBook)
            {
                vm.EPUBViewModel.OnBeforeResize(this.ActualWidth, this.ActualHeight);
            }            
        }

        private void OnResizing(object sender, EventArgs e)
        {
            BookViewModel vm = this.DataContext as BookViewModel;
            if (vm != null && vm.IsEPUBBook)
            {
                vm.EPUBViewModel.OnResizing(this.ActualWidth, this.ActualHeight);
            }
        }

        private void OnResized(object sender, EventArgs e)
        {
            BookViewModel vm = this.DataContext as BookViewModel;
            if (vm != null && vm.IsEPUBBook)
            {
                vm.EPUBViewModel.OnResized(this.ActualWidth, this.ActualHeight);
            }
        }

        // Set the automation name on the overflow button once the window has loaded.
        private void OnLoaded(object sender, EventArgs e)
        {
            // FindName searches the toolbar's applied template, which is normally in place by
            // Loaded. The null check covers a template that has no element of that name.
            System.Windows.Controls.Primitives.ToggleButton overflowButton = (System.Windows.Controls.Primitives.ToggleButton)fToolbar.Template.FindName("OverflowButton", fToolbar);
            if (overflowButton != null)
            {
                // Gives the overflow toggle an accessible name for screen readers and other
                // automation clients.
                overflowButton.SetValue(AutomationProperties.NameProperty, "Open ToolBar Overflow");
            }
        }
    }
}
