/*
 * Commands for the device tab's maintenance settings and for the manager window's browse, login
 * and upload actions.
 */
using System.Windows;
using System.Windows.Controls;


using Selmedex.ViewModels;
using DDLocator = Selmedex.Models.DDLocator;
using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
	public class ManageDeviceTabUpdateMaintenanceSettingsCommand : RelayCommand<ManageDeviceTabViewModel>
	{
		public ManageDeviceTabUpdateMaintenanceSettingsCommand(ManageDeviceTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			// Daily takes precedence over monthly, and HEALTH_CHECK_NOW applies when neither flag
			// is set. For example, daily false and monthly true gives HEALTH_CHECK_MONTHLY, while
			// both true gives HEALTH_CHECK_DAILY.
			var mode = Model.HealthCheckDaily ? DDLocator.Configuration.HealthCheckReminderMode.HEALTH_CHECK_DAILY :
			           Model.HealthCheckMonthly ? DDLocator.Configuration.HealthCheckReminderMode.HEALTH_CHECK_MONTHLY :
			           DDLocator.Configuration.HealthCheckReminderMode.HEALTH_CHECK_NOW;

			Model.UpdateMaintenanceSettings(mode);
		}
	}
	/// <summary>
	/// Opens the view model's file browsing; the parameter is ignored.
	/// </summary>
	public class ManagerWindowBrowseCommand : RelayCommand<ManagerWindowViewModel>
	{
		public ManagerWindowBrowseCommand(ManagerWindowViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.BrowseForFiles();
		}

	}
	public class ManagerWindowLoginCommand : RelayCommand<ManagerWindowViewModel>
	{
		public ManagerWindowLoginCommand(ManagerWindowViewModel model) : base(model)
		{
		}
		public override void Execute(object parameter)
		{

			// The parameter is the PasswordBox itself, so the password is read from the control
			// when the command runs.
			PasswordBox pw = parameter as PasswordBox;
			Model.LoginToDxManager(pw.Password);

		}
	}
	/// <summary>
	/// Starts the upload to the manager through the view model; the parameter is ignored.
	/// </summary>
	public class ManagerWindowUploadCommand : RelayCommand<ManagerWindowViewModel>
	{
		public ManagerWindowUploadCommand(ManagerWindowViewModel model) : base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.UploadToManager();
		}
	}
}
