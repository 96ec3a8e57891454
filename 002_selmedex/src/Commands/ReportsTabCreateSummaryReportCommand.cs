/*
 * Reports-tab command that calls CreateSummaryReport on the view model and ignores its parameter.
 */
using System.Windows;

using Selmedex.ViewModels;

namespace Selmedex.Commands
{
	public class ReportsTabCreateSummaryReportCommand : RelayCommand<ReportsTabViewModel>
	{
		public ReportsTabCreateSummaryReportCommand(ReportsTabViewModel model)
			: base(model)
		{
		}

		public override void Execute(object parameter)
		{
			Model.CreateSummaryReport();
		}
	}
}
