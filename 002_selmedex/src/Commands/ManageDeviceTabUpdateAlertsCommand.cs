/*
 * Device-tab command that calls UpdateAlertSettings through the interface and ignores its
 * parameter.
 */
using System.Windows;


using Selmedex.ViewModels;
using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
	public class ManageDeviceTabUpdateAlertsCommand : RelayCommand<IManageDeviceTabViewModel>
	{
		public ManageDeviceTabUpdateAlertsCommand(IManageDeviceTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.UpdateAlertSettings();
		}
	}
}
