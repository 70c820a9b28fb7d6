using System;
using System.Windows.Input;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Commands {
    /// <summary>Updates the licence with a full metadata import, once the pick list is dealt with.</summary>
    public class UpdateLicenseCommand : ICommand {
        private readonly IEventAggregator fEventAggregator;

        public UpdateLicenseCommand(IEventAggregator eventAggregator) {
            fEventAggregator = eventAggregator;
        }

        public bool CanExecute(object parameter) {
            return true;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            fEventAggregator.Publish(new PickListCheckEvent(new UpdateLicenseEvent(true)));
        }
    }
}
