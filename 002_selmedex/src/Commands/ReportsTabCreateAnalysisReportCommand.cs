/*
 * Reports-tab command that calls CreateAnalysisReport on the view model and ignores its parameter.
 */
using System.Windows;

using Selmedex.ViewModels;

namespace Selmedex.Commands
{
	public class ReportsTabCreateAnalysisReportCommand : RelayCommand<ReportsTabViewModel>
	{
		public ReportsTabCreateAnalysisReportCommand(ReportsTabViewModel model)
			: base(model)
		{
		}
		
		public override void Execute(object parameter)
		{
			Model.CreateAnalysisReport();
		}

	}
}
