/*
 * Log-retrieval command that starts the view model's log download and ignores its parameter.
 */
using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
	public class RetrieveLogsTabDownloadLogsCommand : RelayCommand<IRetrieveLogsViewModel>
	{
		public RetrieveLogsTabDownloadLogsCommand(IRetrieveLogsViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.DownloadLogs();
		}
	}
}
