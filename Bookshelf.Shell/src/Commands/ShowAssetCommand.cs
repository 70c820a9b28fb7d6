using System;
using System.Windows.Input;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Commands {
    /// <summary>Opens the asset (book, item or link) at the URL.</summary>
    public class ShowAssetCommand : ICommand {
        private readonly IEventAggregator fEventAggregator;
        private readonly string fUrl;

        public ShowAssetCommand(IEventAggregator eventAggregator, string url) {
            fEventAggregator = eventAggregator;
            fUrl = url;
        }

        public bool CanExecute(object parameter) {
            return !string.IsNullOrEmpty(fUrl);
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            fEventAggregator.Publish(new ActivateLinkEvent(fUrl));
        }
    }
}
