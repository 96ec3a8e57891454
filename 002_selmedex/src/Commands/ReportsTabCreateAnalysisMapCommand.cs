/*
 * Reports-tab command that calls CreateAnalysisMap on the view model and ignores its parameter.
 */
using System.Windows;

using Selmedex.ViewModels;

namespace Selmedex.Commands
{
	public class ReportsTabCreateAnalysisMapCommand : RelayCommand<ReportsTabViewModel>
	{
		public ReportsTabCreateAnalysisMapCommand(ReportsTabViewModel model)
			: base(model)
		{
		}

		public override void Execute(object parameter)
		{
			Model.CreateAnalysisMap();
		}
	}
}
