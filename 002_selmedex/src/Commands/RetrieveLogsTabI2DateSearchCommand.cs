/*
 * Log-retrieval command that searches for logs in a date range held by the view model; no
 * DatePicker parameter is read.
 */
using System.Windows;
using System.Windows.Controls;


using Selmedex.Models.DDLocator;
using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
	public class RetrieveLogsTabI2DateSearchCommand : RelayCommand<IRetrieveLogsViewModel>
	{
		public RetrieveLogsTabI2DateSearchCommand(IRetrieveLogsViewModel model)
			: base(model)
		{
		}

		public override void Execute(object parameter)
		{
			Model.SearchForLogsInDateRange();
		}
	}
}
