using System.Windows;


using Selmedex.ViewModels.Interfaces;


namespace Selmedex.Commands
{
	/// <summary>
	/// Connect command; Execute does nothing when invoked.
	/// </summary>
	public class ManageDeviceTabConnectCommand : RelayCommand<IManageDeviceTabViewModel>
	{
		public ManageDeviceTabConnectCommand(IManageDeviceTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
		}
	}
}
