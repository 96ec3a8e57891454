/*
 * Base command class that holds the view model passed to its constructor; subclasses override
 * Execute, which does nothing by default.
 */
using System;
using System.Windows.Input;

namespace Selmedex.Commands
{
	#region [COMMAND PATTERN]
	public class RelayCommand<T> : ICommand
	{
		#region [DATA MEMBERS]
		private T model;
		#endregion
		#region [CTOR]

		public RelayCommand(T m)
		{
			this.model = m;
		}
		#endregion
		#region ICommand Members

		public event EventHandler CanExecuteChanged
		{
			// Forwards handlers to CommandManager.RequerySuggested, so WPF re-queries CanExecute
			// after its own input events.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
		public T Model
		{
			get { return model; }
			private set { }
		}

		public bool CanExecute(object parameter)
		{
			// Every command is always enabled.
			return true;
		}

		public virtual void Execute(object parameter)
		{
		}
		#endregion
	}
	#endregion
}
