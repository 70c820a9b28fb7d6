/*
 * ListBox that passes arrow-key navigation and incoming focus to the VirtualizingWrapPanel found
 * in its visual tree. When focus is not already inside the panel, an arrow key calls the panel's
 * matching method and is marked handled. Other keys, and cases where no panel is found, go to
 * ListBox's own handling. Gaining focus asks the panel to focus its current item, and the class
 * supplies CoverViewAutomationPeer for accessibility.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Bookshelf.Shell.Properties;
using JalreRio.Controls;

namespace Bookshelf.Shell.Controls
{
    public class CoverViewListBox : ListBox
    {
        protected override void OnKeyDown(KeyEventArgs e)
        {
            bool wasHandled = false;
            switch( e.Key )
            {
                case Key.Up:
                case Key.Down:
                case Key.Right:
                case Key.Left:
                {
                    VirtualizingWrapPanel panel = GetVisualChild<VirtualizingWrapPanel>( this );
                    // Redirection applies only while keyboard focus is outside the panel; with
                    // focus inside it, the arrow key falls through to base.OnKeyDown.
                    if ( panel != null && !panel.IsKeyboardFocusWithin )
                    {
                        switch( e.Key )
                        {
                            case Key.Up:
                                panel.OnKeyUp();
                                break;

                            case Key.Down:
                                panel.OnKeyDown();
                                break;

                            case Key.Left:
                                panel.OnKeyLeft();
                                break;

                            case Key.Right:
                                panel.OnKeyRight();
                                break;

                        }

                        wasHandled = true;
                    }
                    break;

                }
            }

            // Handled keys skip the base class so ListBox does not also move the selection;
            // everything else keeps the default ListBox behaviour.
            if( !wasHandled )
            {
                base.OnKeyDown( e );
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnGotKeyboardFocus( KeyboardFocusChangedEventArgs e )
        {
            // The base handler runs first, and only then is focus moved into the panel's current
            // item.
            base.OnGotKeyboardFocus( e );
            VirtualizingWrapPanel panel = GetVisualChild<VirtualizingWrapPanel>( this );
            if ( panel != null && !panel.IsKeyboardFocusWithin )
            {
                panel.FocusCurrentItem();
            }
        }

        /// <summary>
        /// Depth-first search that fully explores each child's subtree before moving to the next
        /// sibling, returning the first match or null. It walks the tree again on every call.
        /// </summary>
        private static T GetVisualChild<T>( DependencyObject parent ) where T : Visual
        {
            T child = default( T );

            int numVisuals = VisualTreeHelper.GetChildrenCount( parent );
            for ( int i = 0; i < numVisuals; i++ )
            {
                Visual v = (Visual)VisualTreeHelper.GetChild( parent, i );
                // A child that is itself a T is returned at once, without searching beneath it.
                child = v as T ?? GetVisualChild<T>( v );
                if ( child != null )
                {
                    break;
                }
            }
            return child;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CoverViewAutomationPeer( this );
        }

    }
}
