using System;
using System.Windows.Input;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Commands {
    /// <summary>Shows the bookshelf at the category (collection) with that ID: follows vbk://bookshelf?category=ID.</summary>
    public class ShowCategoryCommand : ICommand {
        private readonly IEventAggregator fEventAggregator;
        private readonly int fCategoryId;

        public ShowCategoryCommand(IEventAggregator eventAggregator, int categoryId) {
            fEventAggregator = eventAggregator;
            fCategoryId = categoryId;
        }

        public bool CanExecute(object parameter) {
            return fCategoryId >= 0;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            fEventAggregator.Publish(new ActivateLinkEvent("vbk://bookshelf?category=" + fCategoryId));
        }
    }
}
