using System;
using System.Windows.Input;
using Bookshelf.Base;

namespace Bookshelf.Shell.Commands {
    /// <summary>Shows the highlights of the highlighter (marker) when hidden, hides them when shown.</summary>
    public class ToggleHighlighterCommand : ICommand {
        private readonly string fId;

        public ToggleHighlighterCommand(string id) {
            fId = id;
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            foreach (WMarker item in WMarker.GetMarkers()) {
                if (item.ID.Equals(fId)) {
                    item.Visible = !item.Visible;
                    break;
                }
            }
        }
    }
}
