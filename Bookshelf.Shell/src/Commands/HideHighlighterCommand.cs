using System;
using System.Windows.Input;
using Bookshelf.Base;

namespace Bookshelf.Shell.Commands {
    /// <summary>Hides the highlights of the highlighter (marker).</summary>
    public class HideHighlighterCommand : ICommand {
        private readonly string fId;

        public HideHighlighterCommand(string id) {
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
                    item.Visible = false;
                    break;
                }
            }
        }
    }
}
