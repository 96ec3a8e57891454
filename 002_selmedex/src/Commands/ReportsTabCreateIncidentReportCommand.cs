/*
 * Reports-tab command that calls CreateIncidentReport on the view model and ignores its parameter.
 */
using System.Windows;

using Selmedex.ViewModels;

namespace Selmedex.Commands
{
	public class ReportsTabCreateIncidentReportCommand : RelayCommand<ReportsTabViewModel>
	{
		public ReportsTabCreateIncidentReportCommand(ReportsTabViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.CreateIncidentReport();
		}

	}
}
