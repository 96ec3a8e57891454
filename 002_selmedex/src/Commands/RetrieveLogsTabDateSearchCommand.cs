/*
 * Log-retrieval command that searches for log files on the date chosen in a DatePicker.
 */
using System.Windows;
using System.Windows.Controls;


using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
	public class RetrieveLogsTabDateSearchCommand : RelayCommand<IRetrieveLogsViewModel>
	{
		public RetrieveLogsTabDateSearchCommand(IRetrieveLogsViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			// SelectedDate is nullable and is passed on as it is when no date is picked.
			var dp = parameter as DatePicker;
			
			Model.SearchForLogFilesOnDate(dp.SelectedDate);
		}
	}
}
