using System;
using System.Windows.Input;

namespace JalreRio.Core
{
    /// <summary>
    /// A command that runs a delegate. It can execute while its predicate (if any) allows it and until it is disposed;
    /// its state is re-queried with WPF's other commands and whenever RaiseCanExecuteChanged is called.
    /// </summary>
    public class RelayCommand : ICommand, IDisposable
    {
        #region Fields

        private Action<object> fExecute;
        private Predicate<object> fCanExecute;
        private EventHandler fCanExecuteChanged;
        private bool fDisposed;

        #endregion

        #region Construction

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            fExecute = execute;
            fCanExecute = canExecute;
        }

        #endregion

        #region ICommand

        public event EventHandler CanExecuteChanged
        {
            add
            {
                fCanExecuteChanged += value;
                if (fCanExecute != null)
                {
                    Requery(value, true);
                }
            }
            remove
            {
                fCanExecuteChanged -= value;
                if (fCanExecute != null)
                {
                    Requery(value, false);
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            if (fDisposed)
            {
                return false;
            }
            return fCanExecute == null || fCanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                fExecute(parameter);
            }
        }

        #endregion

        #region Public Methods

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = fCanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            if (fDisposed)
            {
                return;
            }
            fDisposed = true;
            RaiseCanExecuteChanged();
            fCanExecuteChanged = null;
            fExecute = null;
            fCanExecute = null;
        }

        #endregion

        #region Private Methods

        // Kept apart so that a command without a predicate never touches WPF's CommandManager.
        private static void Requery(EventHandler handler, bool subscribe)
        {
            if (subscribe)
            {
                CommandManager.RequerySuggested += handler;
            }
            else
            {
                CommandManager.RequerySuggested -= handler;
            }
        }

        #endregion
    }

    /// <summary>A <see cref="RelayCommand"/> whose delegate takes the command parameter as a T.</summary>
    public class RelayCommand<T> : RelayCommand
    {
        public RelayCommand(Action<T> execute)
            : base(Wrap(execute))
        {
        }

        private static Action<object> Wrap(Action<T> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            return parameter => execute((T)parameter);
        }
    }
}
