/*
 * Device-tab command that calls the view model's UpdateFirmware and ignores its parameter.
 */
using System.Windows;

using Selmedex.ViewModels;


namespace Selmedex.Commands
{
	public class ManageDeviceTabUpdateFirmwareCommand : RelayCommand<ManageDeviceTabViewModel>
	{
		public ManageDeviceTabUpdateFirmwareCommand(ManageDeviceTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.UpdateFirmware();
		}

	}
}
