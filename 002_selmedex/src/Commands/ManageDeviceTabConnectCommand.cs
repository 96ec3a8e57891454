using System.Windows;


using Selmedex.ViewModels.Interfaces;


namespace Selmedex.Commands
{
	/// <summary>
	/// Connect command: refreshes the device list while nothing is connected, else disconnects.
	/// </summary>
	public class ManageDeviceTabConnectCommand : RelayCommand<IManageDeviceTabViewModel>
	{
		public ManageDeviceTabConnectCommand(IManageDeviceTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.Connect();
		}
	}
}
