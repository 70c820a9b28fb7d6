/*
 * Sets the marker of a group of annotations as one command. Callers add annotations through the
 * constructor or AddAnnotation, and the command keeps its own WAnnotation built from each one.
 * Execute finds the first marker from WMarker.GetMarkers whose ID equals the stored id and assigns
 * it to every stored annotation. If no ID matches, nothing changes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Bookshelf.Base;

namespace Bookshelf.Shell.Commands {
    public class ChangeHighlighterCommand : ICommand {
        private readonly List<WAnnotation> fHighlights;
        private readonly string fId;

        public ChangeHighlighterCommand(string id) {
            fHighlights = new List<WAnnotation>();
            fId = id;
        }

        public ChangeHighlighterCommand(WAnnotation highlight, string id)
            : this(id) {
            AddAnnotation(highlight);
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public void AddAnnotation(WAnnotation highlight) {
            fHighlights.Add(new WAnnotation(highlight));
        }

        public event System.EventHandler CanExecuteChanged {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            // The break stops at the first matching ID, so if IDs repeat, later markers with the
            // same ID are never used.
            foreach (WMarker item in WMarker.GetMarkers()) {
                if (item.ID.Equals(fId)) {
                    foreach (WAnnotation highlight in fHighlights) {
                        highlight.Marker = item;
                    }
                    break;
                }
            }
        }
    }
}
