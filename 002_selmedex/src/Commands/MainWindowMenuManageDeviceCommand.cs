using Selmedex.Commands;
using Selmedex.ViewModels;

namespace Selmedex.Commands
{
    public class MainWindowMenuManageDeviceCommand : RelayCommand<MainWindowViewModel>
    {
        public MainWindowMenuManageDeviceCommand(MainWindowViewModel model) : base(model)
        { }

        public override void Execute(object parameter)
        {
            // Selects the manage-device tab on the main window view model by passing the enum
            // value as an int. The parameter is not used.
            Model.SelectTab((int)MainWindowViewModel.eTab.TAB_MANAGE_DEVICE);
        }
    }
} // End Namespace.
