/*
 * Log-retrieval command that asks the view model to abort a download and ignores its parameter.
 */
using System.Windows;

using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
	public class RetrieveLogsTabAbortDownloadCommand : RelayCommand<IRetrieveLogsViewModel>
	{
		public RetrieveLogsTabAbortDownloadCommand(IRetrieveLogsViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.AbortDownload();
		}

	}
}
