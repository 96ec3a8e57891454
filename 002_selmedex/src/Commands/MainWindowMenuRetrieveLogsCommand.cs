using Selmedex.Commands;
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class MainWindowMenuRetrieveLogsCommand : RelayCommand<MainWindowViewModel>
    {
        public MainWindowMenuRetrieveLogsCommand(MainWindowViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            // Selects the retrieve-logs tab on the main window view model by passing the enum
            // value as an int. The parameter is not used.
            Model.SelectTab((int)MainWindowViewModel.eTab.TAB_RETRIEVE_LOGS);
        }
    }
} // End Namespace.
