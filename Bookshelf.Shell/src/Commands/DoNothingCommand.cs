/*
 * A command that is always enabled and whose Execute ignores its parameter and does nothing;
 * AppCommand uses it in design mode.
 */
using System;
using System.Windows.Input;

namespace Bookshelf.Shell.Commands
{
	public class DoNothingCommand : ICommand
	{
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged 
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; } 
		}

		public void Execute(object parameter)
		{
		}
	}
}
