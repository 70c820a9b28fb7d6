using System;
using System.Windows.Input;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Commands {
    /// <summary>Opens the book at the element (e.g. the section a figure belongs to).</summary>
    public class ShowElementCommand : ICommand {
        private readonly IEventAggregator fEventAggregator;
        private readonly string fBookUrl;
        private readonly int fElementId;

        public ShowElementCommand(IEventAggregator eventAggregator, string bookUrl, int elementId) {
            fEventAggregator = eventAggregator;
            fBookUrl = bookUrl;
            fElementId = elementId;
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            fEventAggregator.Publish(new ActivateElementEvent(fBookUrl, fElementId));
        }
    }
}
