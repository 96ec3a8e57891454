/*
 * Device-tab command that calls the view model's ResetLogo and ignores its parameter.
 */
using System.Windows;


using Selmedex.ViewModels;

namespace Selmedex.Commands
{
	public class ManageDeviceTabResetLogoCommand : RelayCommand<ManageDeviceTabViewModel>
	{
		public ManageDeviceTabResetLogoCommand(ManageDeviceTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.ResetLogo();
		}

	}
}
