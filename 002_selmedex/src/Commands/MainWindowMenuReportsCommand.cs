using Selmedex.Commands;
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class MainWindowMenuReportsCommand : RelayCommand<MainWindowViewModel>
    {
        public MainWindowMenuReportsCommand(MainWindowViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            // Selects the reports tab on the main window view model by passing the enum value as
            // an int. The command parameter is not used.
            Model.SelectTab((int)MainWindowViewModel.eTab.TAB_REPORTS);
        }
    }
} // End Namespace.
