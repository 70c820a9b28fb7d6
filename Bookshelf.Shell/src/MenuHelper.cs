/*
 * Fills WPF menus at runtime with recently viewed assets, highlighter markers and open application
 * windows. Each populate method clears or trims the parent menu and rebuilds it from current data.
 * The first nine entries get "_1" to "_9" headers, so the digits act as access keys.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Commands;
using Caliburn.Micro;

#endregion

namespace Bookshelf.Shell
{
    #region Code

    public class MenuHelper
    {
        #region Fields

        private readonly IEventAggregator fEventAggregator;
        private readonly WRecentlyViewed fRecentlyViewed;

        #endregion

        #region Constructor

        public MenuHelper(IEventAggregator eventAggregator, WRecentlyViewed recentlyViewed)
        {
            fEventAggregator = eventAggregator;
            fRecentlyViewed = recentlyViewed;
        }

        #endregion

        #region Populate Menus

        public bool HasRecentlyViewed => fRecentlyViewed.ItemsList.Count > 0;

        /// <summary>
        /// Items are listed in ItemsList order, and each item opens its URL through
        /// ShowAssetCommand.
        /// </summary>
        public void PopulateRecentlyViewedMenu(MenuItem parent)
        {
            if (parent == null) return;

            parent.Items.Clear();
            var count = 1;
            foreach (WRecentItem recentItem in fRecentlyViewed.ItemsList)
            {
                var menuItem = new MenuItem
                {
                    Header = count < 10 ? $"_{count} {recentItem.fTitle}" : recentItem.fTitle,
                    Command = new ShowAssetCommand(fEventAggregator, recentItem.fURL)
                };

                parent.Items.Add(menuItem);
                count++;
            }
        }

        public void PopulateHighlightersMenu(MenuItem parent)
        {
            if (parent == null) return;

            WNavTreeItem option;
            // An untagged parent is the top-level menu and shows the grouped markers. A submenu
            // built below carries its WNavTreeItem in Tag, so passing that submenu back in lists
            // its children.
            if (parent.Tag == null)
                option = WMarker.GetGroupedMarkers();
            else
                option = parent.Tag as WNavTreeItem;

            if (option == null) return;

            parent.Items.Clear();
            var count = 1;

            foreach (WNavTreeItem navItem in option.Items)
            {
                var menuItem = new MenuItem
                {
                    Header = count < 10 ? $"_{count} {navItem.Title}" : navItem.Title,
                    Tag = navItem
                };

                // Marker entries toggle their visibility, and their check mark mirrors the
                // marker's current state.
                if (navItem.IsMarkerItem)
                {
                    menuItem.IsCheckable = true;
                    menuItem.IsChecked = navItem.Marker.Visible;
                    menuItem.Command = new ToggleHighlighterCommand(navItem.Marker.ID);
                }
                else if (navItem.HasChildren)
                {
                    // The dummy child makes WPF draw a submenu arrow, so the group can be filled
                    // later by calling this method with this item as parent.
                    var childMenuItem = new MenuItem {Header = "Placeholder"};
                    menuItem.Items.Add(childMenuItem);
                }
                
                parent.Items.Add(menuItem);
                count++;
            }
        }

        public void PopulateWindowMenu(MenuItem parent)
        {
            if (parent == null) return;

            // Remove previous window entries
            var i = 0;
            // Counts the fixed ShowBookshelf entries and assumes they come first. Everything from
            // that index on is treated as stale window entries: with 2 fixed items and 5 in total,
            // indices 4, 3 and 2 are removed.
            foreach (var o in parent.Items)
            {
                var item = o as MenuItem;
                if (item != null && item.Command == AppCommand.ShowBookshelf) i++;
            }

            for (var j = parent.Items.Count - 1; j >= i; j--) parent.Items.RemoveAt(j);
            if (parent.Items.Count > 0) parent.Items.Add(new Separator());

            // Populate list
            var count = 1;
            foreach (Window win in Application.Current.Windows)
            {
                var menuItem = new MenuItem
                {
                    Header = count < 10 ? $"_{count} {win.Title}" : win.Title
                };

                // The active window is only checked, with no command. The other windows get a
                // command that brings them forward.
                if (win.IsActive)
                {
                    menuItem.IsChecked = true;
                }
                else
                {
                    var command = new ShowWindowCommand(win) {Log = IoC.Get<ILogEx>()};
                    menuItem.Command = command;
                }

                parent.Items.Add(menuItem);
                count++;
            }
        }

        #endregion
    }

    #endregion
}
