using System;
using System.Windows.Input;

namespace Brarebex.EvdaDor.UI.Commands
{
	/// <summary>A command that runs an action.</summary>
	public class DelegateCommand : ICommand
	{
		private readonly Action _Execute;

		public DelegateCommand(Action execute)
		{
			_Execute = execute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => true;

		public void Execute(object parameter) => _Execute();
	}
}
