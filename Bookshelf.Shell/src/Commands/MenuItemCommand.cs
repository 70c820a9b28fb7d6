/*
 * Wraps a WMenuItem as an always-enabled ICommand. Execute ignores the command parameter and calls
 * the item's own Execute.
 */
using System;
using System.Windows.Input;
using Bookshelf.Base;

namespace Bookshelf.Shell.Commands {
    public class MenuItemCommand : ICommand {
        private readonly WMenuItem fItem;

        public MenuItemCommand(WMenuItem item) {
            fItem = item;
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; } 
        }

        public void Execute(object parameter) {
            // A command built with a null item runs as a no-op instead of throwing.
            if (fItem != null) {
                fItem.Execute();
            }
        }
    }
}
