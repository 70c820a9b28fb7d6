using System;
using System.Windows;
using System.Windows.Input;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Commands {
    /// <summary>Brings the window to the front, restoring it when it is minimized.</summary>
    public class ShowWindowCommand : ICommand {
        private readonly Window fWindow;

        public ShowWindowCommand(Window window) {
            fWindow = window;
        }

        public ILogEx Log { get; set; }

        public bool CanExecute(object parameter) {
            return fWindow != null;
        }

        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            try {
                if (fWindow.WindowState == WindowState.Minimized) {
                    fWindow.WindowState = WindowState.Normal;
                }
                fWindow.Show();
                fWindow.Activate();
            } catch (InvalidOperationException e) {
                if (Log != null) {
                    Log.Error(e);
                }
            }
        }
    }
}
