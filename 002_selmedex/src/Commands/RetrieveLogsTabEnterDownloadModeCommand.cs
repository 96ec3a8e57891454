/*
 * Log-retrieval command that asks the view model to enter download mode and ignores its parameter.
 */
using System.Windows;


using Selmedex.Models;
using Selmedex.ViewModels.Interfaces;

namespace Selmedex.Commands
{
	public class RetrieveLogsTabEnterDownloadModeCommand : RelayCommand<IRetrieveLogsViewModel>
	{
		public RetrieveLogsTabEnterDownloadModeCommand(IRetrieveLogsViewModel model)
			: base(model)
		{
		}
		public override void Execute(object parameter)
		{
			Model.EnterDownloadMode();
		}
	}
}
