/*
 * Cancels registration by calling the view model's CloseAction, which RegistrationWindow sets to
 * close itself; the parameter is ignored.
 */
using Selmedex.Commands;
using Selmedex.ViewModels;
using System.Windows.Controls;

namespace Selmedex.CalMaster.Commands
{
	public class RegistrationWindowCancelCommand : RelayCommand<RegistrationWindowViewModel>
	{
		public RegistrationWindowCancelCommand(RegistrationWindowViewModel model) : base(model)
		{
		}

		public override async void Execute(object parameter)
		{
			Model.CloseAction();
		}
	}
}
