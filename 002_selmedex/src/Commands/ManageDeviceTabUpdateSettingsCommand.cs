/*
 * Device-tab command that calls UpdateFile through the interface and ignores its parameter.
 */
using System.Windows;
using System.Windows.Controls;


using Selmedex.ViewModels.Interfaces;


namespace Selmedex.Commands
{
	public class ManageDeviceTabUpdateSettingsCommand : RelayCommand<IManageDeviceTabViewModel>
	{
		public ManageDeviceTabUpdateSettingsCommand(IManageDeviceTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.UpdateFile();
		}
	}
}
